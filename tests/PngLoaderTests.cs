/*
 * Tests PngLoader against PNGs built in memory by Png. Each one has the signature, an IHDR, any
 * extra chunks, one zlib-compressed IDAT of raw filtered rows and an IEND. Decoding is checked as
 * RGBA bytes, first row first, for each filter and colour type. Refusals are checked as exception
 * types for a bad signature, 16-bit depth, interlacing and a cut file. LoadTexture is checked for
 * row order, filtering and wrapping. Test parallelization is turned off for the whole assembly
 * here, because the test classes share AppDomain data and statics.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

// The jobs share AppDomain data and static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanteFen.Tests;

public class PngLoaderTests
{
    // A PNG of one IDAT; the rows start with their filter byte. The decoder
    // reads no CRC, so the CRCs are left at zero.
    private static byte[] Png(int width, int height, int colorType, byte[] rows, int bitDepth = 8, int interlace = 0, params (string Type, byte[] Data)[] chunks)
    {
        var output = new MemoryStream();
        output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        void Chunk(string type, byte[] data)
        {
            // Chunk lengths are big-endian, as PNG requires.
            output.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            output.Write(Encoding.ASCII.GetBytes(type));
            output.Write(data);
            output.Write(new byte[4]);
        }

        // Width and height fill only the low byte of their four, so these files are at most 255
        // pixels each way. Compression and filter method are 0.
        Chunk("IHDR", new byte[] { 0, 0, 0, (byte)width, 0, 0, 0, (byte)height, (byte)bitDepth, (byte)colorType, 0, 0, (byte)interlace });
        foreach (var (type, data) in chunks)
        {
            Chunk(type, data);
        }

        var compressed = new MemoryStream();
        // leaveOpen keeps compressed readable afterwards. The using must close before ToArray so
        // the zlib trailer is flushed.
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
        {
            zlib.Write(rows);
        }

        // Extra chunks such as PLTE and tRNS are written before IDAT, where PNG places them.
        Chunk("IDAT", compressed.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        return output.ToArray();
    }

    [Fact]
    public void EachRowFilterIsUndone()
    {
        // Two RGBA pixels a row; rows filtered with None, Sub, Up, Average, Paeth.
        var rows = new byte[]
        {
            0, 10, 20, 30, 40, 50, 60, 70, 80,
            1, 1, 2, 3, 4, 5, 6, 7, 8,
            2, 1, 1, 1, 1, 1, 1, 1, 1,
            3, 10, 10, 10, 10, 0, 0, 0, 0,
            4, 1, 1, 1, 1, 0, 0, 0, 0,
        };

        var rgba = PngLoader.Decode(Png(2, 5, 6, rows), out var width, out var height);

        Assert.Equal((2, 5), (width, height));
        // Average, first byte of row four: 10 + (0 + 2) / 2 = 11. Paeth, fifth byte of row five:
        // left 12, up 9 and up-left 11 give p = 10, which is nearest to up, so 0 + 9 = 9.
        Assert.Equal(new byte[]
        {
            10, 20, 30, 40, 50, 60, 70, 80,
            1, 2, 3, 4, 6, 8, 10, 12,
            2, 3, 4, 5, 7, 9, 11, 13,
            11, 11, 12, 12, 9, 10, 11, 12,
            12, 12, 13, 13, 9, 11, 12, 13,
        }, rgba);
    }

    [Fact]
    public void OtherColorTypesComeOutAsRgba()
    {
        // Index 0 takes alpha 9 from tRNS. Index 1 lies past the end of tRNS and is opaque.
        var palette = Png(2, 1, 3, new byte[] { 0, 0, 1 }, chunks: new[] { ("PLTE", new byte[] { 1, 2, 3, 4, 5, 6 }), ("tRNS", new byte[] { 9 }) });
        Assert.Equal(new byte[] { 1, 2, 3, 9, 4, 5, 6, 255 }, PngLoader.Decode(palette, out _, out _));
        // Grey is repeated into red, green and blue, and colour types without alpha get 255.
        Assert.Equal(new byte[] { 7, 7, 7, 255 }, PngLoader.Decode(Png(1, 1, 0, new byte[] { 0, 7 }), out _, out _));
        Assert.Equal(new byte[] { 7, 7, 7, 8 }, PngLoader.Decode(Png(1, 1, 4, new byte[] { 0, 7, 8 }), out _, out _));
        Assert.Equal(new byte[] { 1, 2, 3, 255 }, PngLoader.Decode(Png(1, 1, 2, new byte[] { 0, 1, 2, 3 }), out _, out _));
    }

    [Fact]
    public void UnsupportedOrBrokenFilesAreRefused()
    {
        var grey = Png(1, 1, 0, new byte[] { 0, 7 });

        Assert.Throws<InvalidDataException>(() => PngLoader.Decode(Encoding.ASCII.GetBytes("GIF89a, pas un PNG"), out _, out _));
        Assert.Throws<NotSupportedException>(() => PngLoader.Decode(Png(1, 1, 0, new byte[] { 0, 0, 7 }, bitDepth: 16), out _, out _));
        Assert.Throws<NotSupportedException>(() => PngLoader.Decode(Png(1, 1, 0, new byte[] { 0, 7 }, interlace: 1), out _, out _));
        // Dropping 20 bytes removes the 12-byte IEND and the last 8 bytes of IDAT, so the
        // compressed data ends early.
        Assert.Throws<InvalidDataException>(() => PngLoader.Decode(grey[..^20], out _, out _));
    }

    [Fact]
    public void TextureRowsGoBottomUpWithPointFilteringAndClamping()
    {
        var texture = PngLoader.LoadTexture(Png(1, 2, 0, new byte[] { 0, 0, 0, 255 }));

        // The file's top row is black and its bottom row white, so white comes first, with bytes
        // scaled to 0..1.
        Assert.Equal(new[] { new Color(1f, 1f, 1f, 1f), new Color(0f, 0f, 0f, 1f) }, texture.GetPixels());
        Assert.Equal(FilterMode.Point, texture.filterMode);
        Assert.Equal(TextureWrapMode.Clamp, texture.wrapMode);
    }
}
