namespace BlueZip.App.Localization;

// Resolucion: overlay del idioma -> ingles incrustado -> la propia clave.
internal static class Strings
{
    // Overlays (clave -> valor traducido) por idioma.
    private static readonly Lazy<Dictionary<string, Dictionary<string, string>>> Overlays =
        new(LanguageData.BuildOverlays);

    public static string Get(string lang, string key)
    {
        // English lookups never touch the overlays. The overlay table is only built on the first
        // non-English lookup.
        if (lang != "en" && Overlays.Value.TryGetValue(lang, out var ov)
            && ov.TryGetValue(key, out var overlayHit))
            return overlayHit;

        // A key missing everywhere comes back as itself, so gaps show as raw keys rather than
        // empty text.
        return !LanguageData.En.TryGetValue(key, out var english) ? key : english;   // ingles incrustado
    }
}
