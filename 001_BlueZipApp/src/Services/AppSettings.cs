namespace BlueZip.App.Services;

public enum AppTheme { System, Light, Dark }
/// <summary>
/// Here is also used for dialog extractions that carry an explicit destination.
/// </summary>
public enum ExtractLayoutChoice { Smart, ToFolder, Here }
