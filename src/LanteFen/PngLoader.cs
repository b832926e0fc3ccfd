/*
 * LoadTexture calls Decode, which walks the PNG chunks, gathers and inflates the IDAT data, undoes
 * each row's filter and expands every color type to 8-bit RGBA. LoadTexture then turns those bytes
 * into a point-filtered, clamped texture. Errors surface as exceptions, so callers must expect
 * InvalidDataException or NotSupportedException.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace LanteFen;

// Decodes embedded PNG images without UnityEngine.ImageConversionModule.
// Only 8-bit, non-interlaced images are supported; anything else is refused
// rather than misread.
internal static class PngLoader
{
    public static Texture2D LoadTexture(byte[] png)
    {
        var bytes = Decode(png, out var width, out var height);
        var pixels = new Color[width * height];
        for (var y = 0; y < height; y++)
        {
            // Decode's rows run top-down while Unity's pixel rows run bottom-up, so texture row y
            // reads image row height-1-y; with height 4, y=0 starts at byte 3*width*4.
            var source = (height - 1 - y) * width * 4;
            var destination = y * width;
            for (var x = 0; x < width; x++, source += 4)
            {
                pixels[destination + x] = new Color(bytes[source] / 255f, bytes[source + 1] / 255f, bytes[source + 2] / 255f, bytes[source + 3] / 255f);
            }
        }

        // Sprites stay sharp when scaled up, as with the importer settings.
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
        };
        texture.SetPixels(pixels);
        texture.Apply(false);
        return texture;
    }

    // Top-down RGBA, like the PNG specification.
    public static byte[] Decode(byte[] png, out int width, out int height)
    {
        // Only the length and the first four of the eight signature bytes are compared.
        if (png.Length < 8 || png[0] != 0x89 || png[1] != 0x50 || png[2] != 0x4E || png[3] != 0x47)
        {
            throw new InvalidDataException("pas un PNG");
        }

        int colorType = -1;
        width = height = 0;
        byte[] palette = null, transparency = null;
        using var idat = new MemoryStream();
        // Chunks start after the 8-byte signature: a 4-byte big-endian length, a 4-byte type, the
        // data, then a 4-byte CRC.
        var offset = 8;
        while (offset + 8 <= png.Length)
        {
            var length = ReadInt(png, offset);
            var type = System.Text.Encoding.ASCII.GetString(png, offset + 4, 4);
            var data = offset + 8;
            // ReadInt gives a negative length when the top bit is set, so both checks keep the
            // data range inside the array.
            if (length < 0 || data + length > png.Length)
            {
                throw new InvalidDataException("PNG tronqué");
            }

            // Anything after IEND is ignored.
            if (type == "IEND")
            {
                break;
            }

            switch (type)
            {
                case "IHDR":
                    // IHDR holds width at 0, height at 4, bit depth at 8, color type at 9 and
                    // interlace method at 12.
                    width = ReadInt(png, data);
                    height = ReadInt(png, data + 4);
                    colorType = png[data + 9];
                    if (png[data + 8] != 8 || png[data + 12] != 0)
                    {
                        throw new NotSupportedException("PNG 8 bits non entrelacé attendu");
                    }

                    break;
                case "PLTE":
                    palette = png.AsSpan(data, length).ToArray();
                    break;
                case "tRNS":
                    transparency = png.AsSpan(data, length).ToArray();
                    break;
                case "IDAT":
                    // Image data may be split over several IDAT chunks; together they form one
                    // zlib stream.
                    idat.Write(png, data, length);
                    break;
            }

            // Skips the data and the 4-byte CRC, which is not read.
            offset = data + length + 4;
        }

        // Runs after the loop, so a file with no IHDR still has color type -1 and throws here,
        // before the size check.
        int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => throw new NotSupportedException($"type de couleur PNG {colorType}") };
        if (width <= 0 || height <= 0)
        {
            throw new InvalidDataException("PNG sans en-tête");
        }

        if (colorType == 3 && palette == null)
        {
            throw new InvalidDataException("PNG sans palette");
        }

        var stride = width * channels;
        // Every row starts with one filter-type byte, hence stride plus one.
        var filtered = new byte[(stride + 1) * height];
        idat.Position = 0;
        using (var uncompressed = new ZLibStream(idat, CompressionMode.Decompress))
        {
            for (var filled = 0; filled < filtered.Length;)
            {
                // Read can return fewer bytes than asked, so the loop continues until the buffer
                // is full; a stream ending early throws.
                var read = uncompressed.Read(filtered, filled, filtered.Length - filled);
                if (read <= 0)
                {
                    throw new InvalidDataException("données PNG incomplètes");
                }

                filled += read;
            }
        }

        // Undo the filter of each row, using the row already decoded above it.
        var raw = new byte[stride * height];
        for (var row = 0; row < height; row++)
        {
            var filter = filtered[row * (stride + 1)];
            var from = row * (stride + 1) + 1;
            var to = row * stride;
            var previous = to - stride;
            for (var x = 0; x < stride; x++)
            {
                // Neighbours are one pixel back (channels bytes), and anything left of the first
                // pixel or above row 0 counts as zero.
                var left = x < channels ? 0 : raw[to + x - channels];
                var up = row > 0 ? raw[previous + x] : 0;
                var upLeft = row > 0 && x >= channels ? raw[previous + x - channels] : 0;
                var predictor = filter switch
                {
                    0 => 0,
                    1 => left,
                    2 => up,
                    3 => (left + up) / 2,
                    4 => Paeth(left, up, upLeft),
                    _ => throw new InvalidDataException($"filtre PNG {filter}"),
                };
                // The byte cast wraps modulo 256: filtered 250 plus predictor 10 gives 4.
                raw[to + x] = (byte)(filtered[from + x] + predictor);
            }
        }

        // Type 6 rows are already 8-bit RGBA, so no conversion is needed.
        if (colorType == 6)
        {
            return raw;
        }

        // 8-bit RGBA, one pixel at a time.
        var rgba = new byte[width * height * 4];
        for (int at = 0, index = 0, output = 0; at < width * height; at++, index += channels, output += 4)
        {
            switch (colorType)
            {
                case 0:
                    rgba[output] = rgba[output + 1] = rgba[output + 2] = raw[index];
                    rgba[output + 3] = 255;
                    break;
                case 2:
                    rgba[output] = raw[index];
                    rgba[output + 1] = raw[index + 1];
                    rgba[output + 2] = raw[index + 2];
                    rgba[output + 3] = 255;
                    break;
                case 3:
                {
                    var entry = raw[index];
                    // Each palette entry takes three bytes; with two entries (6 bytes), index 2
                    // needs byte 8 and throws.
                    if (entry * 3 + 2 >= palette.Length)
                    {
                        throw new InvalidDataException("couleur hors palette");
                    }

                    rgba[output] = palette[entry * 3];
                    rgba[output + 1] = palette[entry * 3 + 1];
                    rgba[output + 2] = palette[entry * 3 + 2];
                    // A tRNS chunk shorter than the palette leaves the remaining entries opaque.
                    rgba[output + 3] = transparency != null && entry < transparency.Length ? transparency[entry] : (byte)255;
                    break;
                }
                case 4:
                    rgba[output] = rgba[output + 1] = rgba[output + 2] = raw[index];
                    rgba[output + 3] = raw[index + 1];
                    break;
            }
        }

        return rgba;
    }

    /// <summary>
    /// Big-endian; a value of 2^31 or more comes out negative.
    /// </summary>
    private static int ReadInt(byte[] bytes, int offset) => (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];

    /// <summary>
    /// Picks the neighbour closest to left+up-upLeft, preferring left, then up, on ties; left 10,
    /// up 20, upLeft 15 gives guess 15, costs 5, 5, 0, so upLeft.
    /// </summary>
    private static int Paeth(int left, int up, int upLeft)
    {
        var guess = left + up - upLeft;
        int leftCost = Math.Abs(guess - left), upCost = Math.Abs(guess - up), diagonalCost = Math.Abs(guess - upLeft);
        return leftCost <= upCost && leftCost <= diagonalCost ? left : upCost <= diagonalCost ? up : upLeft;
    }
}
