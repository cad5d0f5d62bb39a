using System;

namespace BlueZip.Core.Archives;

/// <summary>
/// The archive needs a password: none was given, or <see cref="WrongPassword"/> the given one is wrong.
/// Raised before anything is written, so the caller can ask and retry.
/// </summary>
public sealed class ArchivePasswordException : Exception
{
    public ArchivePasswordException(bool wrongPassword)
        : base(wrongPassword ? "The password is wrong." : "The archive needs a password.") => WrongPassword = wrongPassword;

    public bool WrongPassword { get; }
}
