/*
 * Checks VolumeDetector.Detect and StripVolumeSuffix against names from each volume scheme, plus
 * plain files that must be left as they are.
 */
using BlueZip.Core.Archives;
using Xunit;

namespace BlueZip.Tests;

public class VolumeDetectorTests
{
    [Theory]
    [InlineData("x.part07.rar", VolumeScheme.RarPart, "x.part01.rar", 7, false)]
    [InlineData("x.part1.rar", VolumeScheme.RarPart, "x.part1.rar", 1, true)]
    [InlineData("x.r05", VolumeScheme.RarLegacy, "x.rar", 7, false)]
    [InlineData("x.z02", VolumeScheme.ZipSpan, "x.zip", 2, false)]
    [InlineData("/data/x.7z.002", VolumeScheme.NumericSplit, "x.7z.001", 2, false)]
    [InlineData("x.tar.gz.001", VolumeScheme.NumericSplit, "x.tar.gz.001", 1, true)]
    [InlineData("x.zip", VolumeScheme.None, "x.zip", null, true)]
    [InlineData("backup.20231214093000", VolumeScheme.None, "backup.20231214093000", null, true)]
    public void Detect_names_scheme_first_volume_and_index(string name, VolumeScheme scheme, string first, int? index, bool isFirst)
        => Assert.Equal(new VolumeInfo(scheme, first, index, isFirst), VolumeDetector.Detect(name));

    [Theory]
    [InlineData("x.part2.rar", "x.rar")]
    [InlineData("x.z01", "x.zip")]
    [InlineData("x.r00", "x.rar")]
    [InlineData("photos.tar.gz.003", "photos.tar.gz")]
    [InlineData("plain.7z", "plain.7z")]
    public void StripVolumeSuffix_maps_a_volume_to_the_chain_name(string name, string expected)
        => Assert.Equal(expected, VolumeDetector.StripVolumeSuffix(name));
}
