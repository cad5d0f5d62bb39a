using System.Text.Json;
using System.Text.Json.Serialization;
using BlueZip.Core.Archives;

namespace BlueZip.App.Services;

public enum AppTheme { System, Light, Dark }
/// <summary>
/// Here is also used for dialog extractions that carry an explicit destination.
/// </summary>
public enum ExtractLayoutChoice { Smart, ToFolder, Here }

/// <summary>
/// The user's settings, kept as JSON under the user's application-data folder. A missing or broken file gives
/// the defaults.
/// </summary>
public sealed class AppSettings
{
    private static readonly string FilePath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BlueZip", "settings.json");

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>Null follows the system's UI language.</summary>
    public string? Language { get; set; }
    public ArchiveType DefaultFormat { get; set; } = ArchiveType.Zip;
    public CompressionLevelOption DefaultCompressLevel { get; set; } = CompressionLevelOption.Normal;
    public OverwriteMode Overwrite { get; set; } = OverwriteMode.Ask;
    /// <summary>Null detects the codepage of legacy zip file names.</summary>
    public int? ZipCodepage { get; set; }
    public DateTime? LastUpdateCheckUtc { get; set; }
    public string? SkippedVersion { get; set; }

    public static AppSettings Load()
    {
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Json) ?? new AppSettings();
        }
        catch (Exception)
        {
            return new AppSettings();
        }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json));
    }
}
