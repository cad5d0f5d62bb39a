/*
 * Catalogues the supported interface languages and resolves codes and cultures onto them. A
 * case-insensitive lookup built from the list handles the support check and retrieval with an
 * English fallback. It also supplies the right-to-left flag, which becomes a WPF FlowDirection.
 * FromCulture maps a CultureInfo to one of the catalogued codes.
 */
using System.Globalization;
using System.Windows;

namespace BlueZip.App.Localization;

/// <summary>
/// Rtl defaults to false. FromCulture compares Culture against CultureInfo.Name.
/// </summary>
public sealed record Language(string Code, string Culture, string Endonym, string EnglishName, bool Rtl = false);

/// <summary>
/// The supported languages. This catalogue drives the Settings picker; Code stays the BCP-47 form.
/// </summary>
public static class Languages
{
    /// <summary>
    /// Codes must stay unique, because ToDictionary below throws on duplicate keys while the type
    /// initializes.
    /// </summary>
    public static readonly IReadOnlyList<Language> All =
    [
        new("en",      "en-US", "English",            "English"),
        new("ko",      "ko-KR", "한국어",               "Korean"),
        new("ar",      "ar-SA", "العربية",               "Arabic",              Rtl: true),
        new("zh-Hans", "zh-Hans", "简体中文",            "Chinese (Simplified)"),
        new("zh-Hant", "zh-Hant", "繁體中文",            "Chinese (Traditional)"),
        new("cs",      "cs-CZ", "Čeština",              "Czech"),
        new("nl",      "nl-NL", "Nederlands",           "Dutch"),
        new("fr",      "fr-FR", "Français",             "French"),
        new("de",      "de-DE", "Deutsch",              "German"),
        new("id",      "id-ID", "Bahasa Indonesia",     "Indonesian"),
        new("it",      "it-IT", "Italiano",             "Italian"),
        new("ja",      "ja-JP", "日本語",               "Japanese"),
        new("pl",      "pl-PL", "Polski",               "Polish"),
        new("pt-BR",   "pt-BR", "Português (Brasil)",   "Portuguese (Brazil)"),
        new("ru",      "ru-RU", "Русский",              "Russian"),
        new("es",      "es-ES", "Español",              "Spanish"),
        new("th",      "th-TH", "ไทย",                  "Thai"),
        new("tr",      "tr-TR", "Türkçe",               "Turkish"),
        new("uk",      "uk-UA", "Українська",           "Ukrainian"),
        new("vi",      "vi-VN", "Tiếng Việt",           "Vietnamese"),
    ];

    /// <summary>
    /// Matching ignores case, so "ZH-HANS" still finds zh-Hans.
    /// </summary>
    private static readonly Dictionary<string, Language> ByCode =
        All.ToDictionary(l => l.Code, StringComparer.OrdinalIgnoreCase);

    public static bool IsSupported(string? code) => code is not null && ByCode.ContainsKey(code);

    /// <summary>
    /// A null or unknown code falls back to English, which relies on "en" staying in the list.
    /// </summary>
    public static Language Get(string? code) =>
        code is not null && ByCode.TryGetValue(code, out var lang) ? lang : ByCode["en"];

    /// <summary>Right-to-left layout (Arabic).</summary>
    public static bool IsRtl(string? code) => code is not null && ByCode.TryGetValue(code, out var lang) && lang.Rtl;

    /// <summary>
    /// Null or unknown codes lay out left-to-right.
    /// </summary>
    public static FlowDirection FlowOf(string? code) => IsRtl(code) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

    /// <summary>
    /// Maps a culture to a supported code: an exact culture match first.
    /// zh: Hant-script cultures (and TW, HK, MO) map to zh-Hant, everything else to zh-Hans.
    /// pt defaults to Brazilian; otherwise the two-letter code, or English.
    /// </summary>
    public static string FromCulture(CultureInfo ci)
    {
        // An exact culture match wins first, for example "ko-KR" gives "ko".
        foreach (var lang in All)
            if (string.Equals(lang.Culture, ci.Name, StringComparison.OrdinalIgnoreCase))
                return lang.Code;
        var two = ci.TwoLetterISOLanguageName;
        // No exact match exists for zh-TW, so this branch returns zh-Hant, while zh-CN and zh-SG
        // become zh-Hans.
        if (two == "zh")
        {
            var name = ci.Name;
            return name.Contains("Hant", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("-TW", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("-HK", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("-MO", StringComparison.OrdinalIgnoreCase) ? "zh-Hant" : "zh-Hans";
        }
        // For example, pt-PT has no entry of its own and is sent to Brazilian Portuguese.
        if (two == "pt") return "pt-BR";
        // For example, "de-AT" falls back to its two-letter "de", while an uncatalogued language
        // such as "sv-SE" becomes "en".
        return ByCode.TryGetValue(two, out var match) ? match.Code : "en";
    }
}
