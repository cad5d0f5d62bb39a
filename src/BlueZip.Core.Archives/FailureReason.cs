namespace BlueZip.Core.Archives;

/// <summary>Sanitized classification of a failed item.</summary>
public enum FailureReason
{
    /// <summary>
    /// Failures are per item, so one entry can fail while others in the batch still extract.
    /// </summary>
    CrcError,
    DataError,
    UnsupportedMethod,
    Unavailable,
    UnexpectedEnd,
    IoError,
    // Refused before attempting — no partial output.
    UnsafePath,
    Unknown,
}
