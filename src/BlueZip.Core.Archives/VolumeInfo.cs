namespace BlueZip.Core.Archives;

/// <summary>What <see cref="VolumeDetector.Detect"/> found: the naming scheme, the bare name of the chain's first
/// volume, the volume's index (null for a plain file) and whether this volume is the first.</summary>
public sealed record VolumeInfo(VolumeScheme Scheme, string FirstVolumeName, int? Index, bool IsFirst);
