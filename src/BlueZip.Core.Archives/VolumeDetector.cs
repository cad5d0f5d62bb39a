using System.IO;
using System.Text.RegularExpressions;

namespace BlueZip.Core.Archives;

/// <summary>
/// Recognises multi-volume archive naming conventions and reports which scheme applies, the name of the chain's
/// first volume, and the volume's index.
/// </summary>
public static partial class VolumeDetector
{
    // RAR: name.part1.rar, name.part2.rar, ... (modern RAR5 / RAR4 volumes).
    [GeneratedRegex(@"^(?<base>.+)\.part(?<n>\d+)\.rar$", RegexOptions.IgnoreCase)]
    private static partial Regex RarPartRx();

    // RAR: name.rar, name.r00, name.r01, ... (legacy RAR3 chain).
    [GeneratedRegex(@"^(?<base>.+)\.r(?<n>\d{2,})$", RegexOptions.IgnoreCase)]
    private static partial Regex RarLegacyRx();

    // ZIP: name.z01, name.z02, ... name.zip (PKZIP "spanned" archives).
    [GeneratedRegex(@"^(?<base>.+)\.z(?<n>\d{2,})$", RegexOptions.IgnoreCase)]
    private static partial Regex ZipSpanRx();

    // Generic numeric split: name.001, name.002, ... — common on TAR.GZ and 7-zip split archives.
    [GeneratedRegex(@"^(?<base>.+)\.(?<n>\d{3,})$")]
    private static partial Regex NumericRx();

    /// <summary>Inspects <paramref name="fileName"/> (bare name or full path) and returns a
    /// <see cref="VolumeInfo"/> describing its scheme, stem, and index.</summary>
    public static VolumeInfo Detect(string fileName)
    {
        // Only the bare name is matched, so directory parts never affect detection or the returned
        // first-volume name.
        string name = Path.GetFileName(fileName);

        // Order matters: NumericRx runs before ZipSpanRx and RarLegacyRx, so a name matching
        // several patterns takes the first scheme that succeeds. An index past int range matches
        // no scheme, so a timestamp extension leaves a plain file.
        var rp = RarPartRx().Match(name);
        if (rp.Success && int.TryParse(rp.Groups["n"].Value, out int n))
        {
            // The first volume's name keeps the index's zero padding, e.g. "x.part07.rar" gives
            // "x.part01.rar" and "x.part7.rar" gives "x.part1.rar".
            int width = rp.Groups["n"].Value.Length;
            return new VolumeInfo(VolumeScheme.RarPart, rp.Groups["base"].Value + ".part" + One(width) + ".rar", n, n == 1);
        }

        var ns = NumericRx().Match(name);
        if (ns.Success && int.TryParse(ns.Groups["n"].Value, out n))
        {
            int width = ns.Groups["n"].Value.Length;
            return new VolumeInfo(VolumeScheme.NumericSplit, ns.Groups["base"].Value + "." + One(width), n, n == 1);
        }

        var zs = ZipSpanRx().Match(name);
        if (zs.Success && int.TryParse(zs.Groups["n"].Value, out n))
        {
            // The .zip file is the first volume, so a .zNN file is never reported as first.
            return new VolumeInfo(VolumeScheme.ZipSpan, zs.Groups["base"].Value + ".zip", n, false);
        }

        var lr = RarLegacyRx().Match(name);
        if (lr.Success && int.TryParse(lr.Groups["n"].Value, out n))
        {
            // The .rar file counts as part 1, so .r00 is part 2; e.g. "x.r05" gives part 7.
            return new VolumeInfo(VolumeScheme.RarLegacy, lr.Groups["base"].Value + ".rar", n + 2, false);
        }

        // A plain file is a chain of one: no index and always first.
        return new VolumeInfo(VolumeScheme.None, name, null, true);
    }

    /// <summary>Returns <paramref name="fileName"/>'s bare name with any volume suffix stripped: RAR and ZIP
    /// volumes map to the chain's .rar/.zip name, numeric splits lose their numeric extension.</summary>
    public static string StripVolumeSuffix(string fileName)
    {
        string name = Path.GetFileName(fileName);
        // This order differs from Detect: a name like "x.z001" maps to "x.zip" here but Detect
        // treats it as a numeric split.
        var rp = RarPartRx().Match(name); if (rp.Success) return rp.Groups["base"].Value + ".rar";
        var zs = ZipSpanRx().Match(name); if (zs.Success) return zs.Groups["base"].Value + ".zip";
        var lr = RarLegacyRx().Match(name); if (lr.Success) return lr.Groups["base"].Value + ".rar";
        var ns = NumericRx().Match(name); if (ns.Success) return ns.Groups["base"].Value;
        return name;
    }

    /// <summary>
    /// Builds the index 1 padded to the matched width, e.g. width 3 gives "001".
    /// </summary>
    private static string One(int width) => 1.ToString().PadLeft(width, '0');
}
