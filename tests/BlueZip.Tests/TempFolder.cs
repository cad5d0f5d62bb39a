/*
 * Gives each test class instance its own temporary folder, a helper that writes a file there after
 * creating its parent folders, and deletes the whole folder on dispose.
 */
namespace BlueZip.Tests;

/// <summary>A fresh folder per test class instance, deleted afterwards.</summary>
public abstract class TempFolder : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("bluezip-").FullName;

    protected string Make(string relative, string content)
    {
        var path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
