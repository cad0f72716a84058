using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GameExplorerLite;

/// <summary>Programmstart, Datenordner, Schriften und Farben der Oberfläche.</summary>
public partial class App : Application
{
    /// <summary>Eigener Datenordner: links.json, settings.json und der Ordner „Bilder“.</summary>
    public static readonly string DataDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "URL-Videos-Manager");

    /// <summary>Mitgeliefertes Standard-Hintergrundbild im Programmordner.</summary>
    public static readonly string DefaultBackgroundImage = Path.Combine(AppContext.BaseDirectory, "Hintergrund.png");

    /// <summary>Schlüssel der Schriftarten, wie sie in den Einstellungen stehen.</summary>
    public static readonly string[] FontKeys = { "Standard", "Handschrift", "Schreibschrift", "Kalligrafie" };
    private static readonly string[] FontNames = { "Segoe UI", "Ink Free", "Segoe Script", "Lucida Handwriting" };

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Loc.Apply(Loc.LoadSaved());          // gespeicherte Sprache vor dem ersten Fenster
        new MainWindow().Show();
    }

    /// <summary>Schrift des Hauptfensters und aller Dialoge (per {DynamicResource AppFont}).</summary>
    public static void ApplyFont(string key)
    {
        int i = Array.IndexOf(FontKeys, key);
        Current.Resources["AppFont"] = new FontFamily(FontNames[i < 0 ? 1 : i]);
    }

    /// <summary>Farbe aus Text wie „#3B6EA8“; false bei leerem oder ungültigem Text.</summary>
    public static bool TryParseColor(string value, out Color color)
    {
        color = default;
        if (string.IsNullOrWhiteSpace(value)) return false;
        try { color = (Color)ColorConverter.ConvertFromString(value.Trim()); return true; }
        catch { return false; }
    }

    /// <summary>Kontrastverhältnis zweier Farben (1 bis 21) aus der relativen Leuchtdichte.</summary>
    public static double ContrastRatio(Color a, Color b)
    {
        static double Linear(byte v) { double s = v / 255.0; return s <= 0.03928 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4); }
        static double Luminance(Color c) => 0.2126 * Linear(c.R) + 0.7152 * Linear(c.G) + 0.0722 * Linear(c.B);
        double la = Luminance(a), lb = Luminance(b);
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    /// <summary>Farben in die Ressourcen legen; leere Schriftfarbe = automatisch passend zum Panel,
    /// leere Rollenfarbe = wie die Schriftfarbe, leere Button-Farbe = Standardaussehen.</summary>
    public static void ApplyTheme(string background, string panel, double panelOpacity, string text,
        string[] roleColors, string buttonBack)
    {
        var r = Current.Resources;
        TryParseColor(background, out var bg);
        TryParseColor(panel, out var p);
        if (!TryParseColor(text, out var t))
            t = ContrastRatio(Colors.Black, p) >= ContrastRatio(Colors.White, p) ? Colors.Black : Colors.White;
        Color Role(int i) => TryParseColor(roleColors[i], out var c) ? c : t;

        r["BackgroundBrush"] = new SolidColorBrush(bg);
        r["PanelBrush"] = new SolidColorBrush(p) { Opacity = panelOpacity };
        r["DialogBrush"] = new SolidColorBrush(p);
        r["TextBrush"] = new SolidColorBrush(t);
        r["MutedBrush"] = new SolidColorBrush(Color.FromArgb(0xB0, t.R, t.G, t.B));
        r["TitleBrush"] = new SolidColorBrush(Role(0));
        r["LabelBrush"] = new SolidColorBrush(Role(1));
        r["InfoBrush"] = new SolidColorBrush(Role(2));
        var buttons = new Style(typeof(Button));
        buttons.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Role(3))));
        if (TryParseColor(buttonBack, out var b))
            buttons.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(b)));
        r[typeof(Button)] = buttons;
    }
}
