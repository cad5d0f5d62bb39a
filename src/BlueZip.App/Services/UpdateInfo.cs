namespace BlueZip.App.Services;

/// <summary>A newer published version: its number, its https download page and its release notes.</summary>
public sealed record UpdateInfo(string Version, string Url, string? Notes);
