namespace BlueZip.App.Services;

/// <summary>One archive of an extract batch; <paramref name="Destination"/> is set by the extract dialog.</summary>
public sealed record ExtractSpec(string Archive, ExtractLayoutChoice Layout, string? Destination = null);
