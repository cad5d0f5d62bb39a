using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BlueZip.Core.Archives;

/// <summary>Where an extraction goes.</summary>
public sealed record ExtractPlan(string DestinationRoot);

/// <summary>
/// Chooses extraction folders: a new folder named for the archive, or, for the smart choice, the archive's own
/// folder when the archive holds a single top-level item.
/// </summary>
public static class SmartExtract
{
    private static readonly string[] ArchiveExtensions =
        { ".zip", ".7z", ".rar", ".tar", ".gz", ".tgz", ".bz2", ".tbz", ".tbz2", ".xz", ".txz", ".zst" };

    /// <summary>
    /// A free folder under <paramref name="destination"/> named for the archive without its volume suffix and
    /// archive extensions: "x.part1.rar" gives "x", "photos.tar.gz" gives "photos".
    /// </summary>
    public static ExtractPlan PlanToFolder(string archivePath, string destination, Func<string, bool> pathExists)
    {
        string name = VolumeDetector.StripVolumeSuffix(archivePath);
        while (ArchiveExtensions.Contains(Path.GetExtension(name), StringComparer.OrdinalIgnoreCase)
               && Path.GetFileNameWithoutExtension(name).Length > 0)
        {
            name = Path.GetFileNameWithoutExtension(name);
        }

        return new ExtractPlan(NameCollision.UniqueFile(Path.Combine(destination, name), pathExists));
    }

    /// <summary>
    /// One top-level item extracts in place into the archive's folder, unless that item already exists there;
    /// several go into <see cref="PlanToFolder"/> under the archive's folder.
    /// </summary>
    public static ExtractPlan Choose(string archivePath, IEnumerable<ArchiveEntry> entries, Func<string, bool> pathExists)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(archivePath));
        var tops = entries.Select(e => e.Path.Replace('\\', '/').Trim('/').Split('/')[0]).Where(t => t.Length > 0).Distinct().ToList();
        return tops.Count == 1 && !pathExists(Path.Combine(folder, tops[0]))
            ? new ExtractPlan(folder)
            : PlanToFolder(archivePath, folder, pathExists);
    }
}
