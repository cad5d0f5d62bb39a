using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace BlueZip.App.Localization;

// Reactive localization WITHOUT x:Uid:
//   - {loc:T Key} en XAML  -> enlace al indexador (se actualiza al cambiar idioma).
//   - Loc.T("Key")/Loc.TF  -> acceso imperativo (no enlazable, ej. Title de ventana).
// Resolucion: overlay del idioma activo, y caida a ingles si falta la clave.
public sealed class Loc : INotifyPropertyChanged
{
    public static Loc Instance { get; } = new Loc();

    private string _lang = "en";

    private Loc() { }

    public string Lang => _lang;

    public FlowDirection FlowDirection => Languages.FlowOf(_lang);

    /// <summary>
    /// Never throws for an unknown key. The lookup falls back to English, then to the key itself.
    /// </summary>
    public string this[string key] => Strings.Get(_lang, key);

    public void SetLanguage(string lang)
    {
        // Unknown or unsupported codes fall back to "en", so Lang always names a supported
        // language.
        _lang = Languages.IsSupported(lang) ? lang : "en";
        try
        {
            // Only the UI culture changes: the current thread's and the default for new threads.
            // CurrentCulture is left as it was.
            var c = CultureInfo.GetCultureInfo(Languages.Get(_lang).Culture);
            CultureInfo.CurrentUICulture = c;
            CultureInfo.DefaultThreadCurrentUICulture = c;
        }
        catch (CultureNotFoundException) { /* cultura puede faltar segun runtime; ignora */ }

        // String.Empty => todos los enlaces "[key]" y las propiedades derivadas
        // (FlowDirection) se re-evaluan.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    public static string T(string key) => Instance[key];
    /// <summary>
    /// The translated text must have no more placeholders than args supplied, or string.Format
    /// throws FormatException.
    /// </summary>
    public static string TF(string key, params object[] args) => string.Format(Instance[key], args);

    public event PropertyChangedEventHandler? PropertyChanged;
}

// Markup {loc:T Key}
[MarkupExtensionReturnType(typeof(object))]
public sealed class TExtension : MarkupExtension
{
    [ConstructorArgument("key")]
    public string Key { get; set; } = string.Empty;

    public TExtension() { }
    public TExtension(string key) => Key = key;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The path "[Key]" targets the indexer, so the empty-name PropertyChanged raised by
        // SetLanguage refreshes every such binding.
        var b = new System.Windows.Data.Binding($"[{Key}]")
        {
            Source = Loc.Instance,
            Mode = System.Windows.Data.BindingMode.OneWay,
        };
        return b.ProvideValue(serviceProvider);
    }
}
