/*
 * Holds the user-adjustable settings, which are serialized as JSON, with defaults set by the
 * property initializers. OrderedCategories merges the saved CategoryOrder with Rubriken.All.
 * Rubriken.All includes Rubriken.Custom, so custom categories must be loaded there before the
 * order or VisibleCategories is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace GameExplorerLite;

/// <summary>Die Einstellungen — die eine Quelle für alles, was man einstellen kann.</summary>
public class AppSettings
{
    /// <summary>
    /// A new array is built on each read, so writing into it leaves the four properties unchanged,
    /// and JsonIgnore keeps it out of the file.
    /// </summary>
    [JsonIgnore]
    public string[] RoleColors => new[] { TitleColor, LabelColor, InfoColor, ButtonColor };

    /// <summary>Schemaversion der Einstellungen.</summary>
    public int SettingsVersion { get; set; }

    /// <summary>Die gemerkte Reihenfolge, auf alle übrigen Rubriken aufgefüllt.</summary>
    public List<string> OrderedCategories()
    {
        // Drops saved names no longer in Rubriken.All and keeps the first copy of duplicates, so
        // ["Spiele","X","Spiele"] becomes ["Spiele"].
        var ordered = CategoryOrder.Where(c => Rubriken.All.Contains(c)).Distinct().ToList();
        // Categories not yet listed are appended in Rubriken.All order.
        ordered.AddRange(Rubriken.All.Where(c => !ordered.Contains(c)));
        return ordered;
    }

    public bool FullView { get; set; } = true;
    public string AppFont { get; set; } = "Handschrift";
    public string SortMode { get; set; } = "Name";
    public bool ShowFps { get; set; } = true;
    public int TileSize { get; set; } = 170;
    public string BackgroundColor { get; set; } = "#1F1230";
    public string BackgroundImage { get; set; } = App.DefaultBackgroundImage;
    public double BackgroundImageOpacity { get; set; } = 1;
    public double PanelOpacity { get; set; } = 0.25;
    public double WindowOpacity { get; set; } = 1;
    public string Language { get; set; } = "";
    public string TitleColor { get; set; } = "#7CC4FF";
    public string LabelColor { get; set; } = "#8CF0B4";
    public string InfoColor { get; set; } = "";
    public string ButtonColor { get; set; } = "";
    public string CategoryHeadColor { get; set; } = "";
    public Dictionary<string, string> CategoryColors { get; set; } = new();
    public string ButtonBackColor { get; set; } = "";
    public string TextColor { get; set; } = "";
    public string PanelColor { get; set; } = "#191919";
    public string ImageFit { get; set; } = "Auto";
    /// <summary>
    /// Copies the categories known at construction time.
    /// </summary>
    public List<string> VisibleCategories { get; set; } = new(Rubriken.All);
    public List<string> CustomCategories { get; set; } = new();
    public List<string> CategoryOrder { get; set; } = new();
    public List<string> KnownCategories { get; set; } = new();
}
