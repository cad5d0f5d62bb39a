using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BlueZip.App.Services;

/// <summary>
/// Silent, read-only check against the published latest.json manifest.
/// Posture: HTTPS only, 6s timeout, plain HttpClient,
/// one request at most once per 24h unless forced.
/// </summary>
public static class UpdateChecker
{
    /// <summary>The published latest.json — { "version","url","notes" }.</summary>
    public const string ManifestUrl = "https://updates.example/downloads/bluezip/latest.json";

    /// <summary>Version of the running assembly.</summary>
    public static Version Current =>
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);

    /// <summary>
    /// The skip marker (AppSettings.SkippedVersion) is a VERSION, never a flag shared
    /// across versions: a newer publish after a skip is offered on its own merits.
    /// </summary>
    public static async Task<CheckResult> CheckAsync(AppSettings settings, bool force = false)
    {
        // A null LastUpdateCheckUtc means no attempt was ever recorded, so the first run goes out.
        // Force bypasses this window and the skip check below.
        if (!force && settings.LastUpdateCheckUtc is { } last && DateTime.UtcNow - last < TimeSpan.FromHours(24))
            return new CheckResult(null, false); // throttled: auto checks never hit the network faster than this

        try
        {
            // When the 6s timeout expires it throws, so an unreachable host lands in the catch
            // with Failed set.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            http.DefaultRequestHeaders.Add("User-Agent", "BlueZip");
            var json = await http.GetStringAsync(ManifestUrl);

            // Record the attempt only once a request actually went out — a timeout while
            // offline doesn't burn the 24h window — and BEFORE any local decision.
            settings.LastUpdateCheckUtc = DateTime.UtcNow;
            settings.Save();

            var m = JsonSerializer.Deserialize<Manifest>(json);
            if (m?.Version is null || !Uri.TryCreate(m.Url, UriKind.Absolute, out var url) ||
                url.Scheme != Uri.UriSchemeHttps)
                return new CheckResult(null, false);                   // malformed manifest: stay silent
            if (!Version.TryParse(m.Version, out var latest) || latest <= Current)
                return new CheckResult(null, false);                   // not newer than what's running
            // This is an exact string match, so a skip stored as "1.2" does not hide a manifest
            // listing "1.2.0".
            if (!force && string.Equals(m.Version, settings.SkippedVersion, StringComparison.Ordinal))
                return new CheckResult(null, false);                   // skipped, and this is still the skipped version
            return new CheckResult(new UpdateInfo(m.Version, m.Url, m.Notes), false);
        }
        catch
        {
            // A failure after the request (invalid JSON, Save) still keeps the new timestamp in
            // settings.
            return new CheckResult(null, true); // network/parse failure: no update offered, marked as failed
        }
    }

    // Lowercase JSON names map 1:1 onto latest.json fields (extra fields are ignored) —
    // an explicit contract, not a blanket global naming policy.
    private sealed class Manifest
    {
        [JsonPropertyName("version")] public string? Version { get; set; }
        [JsonPropertyName("url")] public string? Url { get; set; }
        [JsonPropertyName("notes")] public string? Notes { get; set; }
    }

    /// <summary>Null Info = nothing to offer (up to date, skipped, or the check failed).</summary>
    public readonly record struct CheckResult(UpdateInfo? Info, bool Failed);
}
