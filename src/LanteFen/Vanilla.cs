/*
 * Keeps one on/off flag in app domain data, shared by every plugin copy; unset reads as off.
 */
using System;

namespace LanteFen;

internal static class Vanilla
{
    private const string Key = "evrivik.vanilla";

    public static bool Active => AppDomain.CurrentDomain.GetData(Key) is true;

    public static void Set(bool active) => AppDomain.CurrentDomain.SetData(Key, active);
}
