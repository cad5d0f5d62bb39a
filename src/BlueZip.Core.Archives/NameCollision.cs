using System;
using System.IO;

namespace BlueZip.Core.Archives;

public static class NameCollision
{
    /// <summary>
    /// <paramref name="path"/> when <paramref name="exists"/> says it is free, else the first free one of
    /// "name (2).ext", "name (3).ext", ...
    /// </summary>
    public static string UniqueFile(string path, Func<string, bool> exists)
    {
        string dir = Path.GetDirectoryName(path) ?? "", stem = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
        for (int n = 2; exists(path); n++)
        {
            path = Path.Combine(dir, $"{stem} ({n}){ext}");
        }

        return path;
    }
}
