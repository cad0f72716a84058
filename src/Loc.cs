/*
 * Picks the display language (German or English) and translates the program's German texts into
 * English. Resolve turns a stored setting into "de" or "en", and LoadSaved reads that setting from
 * settings.json in the data folder. Apply stores the result in Language and writes translated
 * strings into the application's resource dictionary, so XAML elements that reference those keys
 * refresh. T and F translate texts used in code by looking up the German text as a key in En, and
 * fall back to the German text when no entry exists. CategoryNameConverter does the same for
 * category names in bindings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace GameExplorerLite;

/// <summary>Sprachen: deutsch oder englisch.</summary>
public static class Loc
{
    /// <summary>
    /// The current display language, always "de" or "en", because only Apply assigns it and it
    /// passes the value through Resolve first. Until Apply runs it stays "de", so T and F return
    /// the German text unchanged, even when the saved setting is English.
    /// </summary>
    public static string Language { get; private set; } = "de";

    /// <summary>
    /// Maps any setting to exactly "de" or "en". Only the exact, case-sensitive strings "de" and
    /// "en" count as an explicit choice. Anything else, such as null, "auto", "DE" or "fr", falls
    /// through to the operating system's UI language.
    /// </summary>
    public static string Resolve(string? setting)
    {
        // Explicit choices are returned as they are. This makes Resolve idempotent: Apply can call
        // it again on a value that LoadSaved already resolved and get the same result.
        if (setting == "de" || setting == "en") return setting;   // explizit gewählt
        // Uses the UI culture rather than the formatting culture, so the language follows the
        // Windows display language. For de-DE, de-AT or de-CH the two-letter name is "de".
        var iso = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Every non-German UI language maps to English. For example, fr-FR gives "fr", which is
        // not "de", so the result is "en".
        return iso == "de" ? "de" : "en";                          // Automatik: nur de oder en
    }

    /// <summary>
    /// Returns the resolved language from the saved settings without applying it. The caller still
    /// has to pass the result to Apply for Language and the UI texts to change. Any failure while
    /// reading leads to the same result as having no saved setting.
    /// </summary>
    public static string LoadSaved()
    {
        // The empty catch below covers unreadable files, malformed JSON, a root that is not an
        // object, and a Language value that is not a string. In all of these cases control reaches
        // the automatic fallback at the end.
        try
        {
            // Only the "Language" property of settings.json is read here. Any other properties in
            // the file are ignored by this method.
            string file = Path.Combine(App.DataDir, "settings.json");
            // When no settings file exists yet, the method skips straight to the automatic choice
            // based on the UI culture.
            if (File.Exists(file))
            {
                // JsonDocument is disposed at the end of the block through using var.
                // JsonDocument.Parse throws JsonException on malformed text, which the surrounding
                // catch absorbs.
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                // The property name match is case-sensitive. A JSON null yields a null string,
                // which Resolve treats as automatic. A number or object makes GetString throw, and
                // the catch then falls back to Resolve(null).
                if (doc.RootElement.TryGetProperty("Language", out var v))
                    return Resolve(v.GetString());
            }
        }
        catch { }
        // This is reached when the file is missing, lacks a "Language" property, or cannot be
        // read. The language is then chosen from the UI culture.
        return Resolve(null);
    }

    /// <summary>Übersetzt einen deutschen Text; bei Deutsch wird der Text unverändert geliefert.</summary>
    public static string T(string de) =>
        Language == "en" && En.TryGetValue(de, out var t) ? t : de;

    /// <summary>
    /// Translates the format template first and fills in the arguments afterwards. Because of this,
    /// the English template may reorder or reformat placeholders. For example, "  ·  Zuletzt:
    /// {0:dd.MM.yyyy}" becomes "  ·  Last: {0:yyyy-MM-dd}" in English, so the same date prints in a
    /// different layout. string.Format throws FormatException when a template refers to an index
    /// beyond the supplied args. An untranslated template is formatted as German.
    /// </summary>
    public static string F(string de, params object[] args) => string.Format(T(de), args);

    /// <summary>Setzt die Sprache und tauscht alle Texte der Oberfläche (per Ressourcen-Schlüssel).</summary>
    public static void Apply(string setting)
    {
        // Language must be set before the loop below, because T reads it. If this order were
        // reversed, the resources would receive texts in the previous language.
        Language = Resolve(setting);
        // Writing into the application-level dictionary affects every window whose elements use
        // {DynamicResource} with these keys. Elements that look the keys up with StaticResource
        // keep their first value. Application.Current must exist, so this only works once a WPF
        // Application is running.
        System.Windows.ResourceDictionary r = System.Windows.Application.Current.Resources;
        // Each key is overwritten with the translated text, or with the German text when En has no
        // matching entry. Switching back to "de" therefore restores the German texts because T
        // returns its input. The keys here must match the resource keys used in XAML exactly, or
        // the affected elements keep their previous text.
        foreach (var (key, de) in XamlTexts)
            r[key] = T(de);
    }

    /// <summary>Ressourcen-Schlüssel der Oberflächentexte (in XAML per {DynamicResource} eingebunden).</summary>
    private static readonly (string Key, string De)[] XamlTexts =
    {
        ("S_900","Sprache"),("S_904","Version"),
        ("S_907","✏  Bearbeiten …"),("S_908","📋  Adresse kopieren"),("S_905","🔑  Seriencode eingeben …"),
        ("S_001","Links durchsuchen"),("S_002","Sortierung"),
        ("S_003","Hinzugefügt"),("S_004","Zuletzt geöffnet"),("S_005","Meist geöffnet"),
        ("S_007","Bewertung"),("S_008","★ Favoriten"),
        ("S_009","＋ Link"),("S_010","☰ Mehr"),("S_011","🔖  Lesezeichen importieren …"),
        ("S_012","💾  Sicherung erstellen …"),("S_013","📂  Sicherung wiederherstellen …"),
        ("S_014","⚙ Einstellungen"),("S_015","❓ Hilfe"),
        ("S_016","Meine Links"),("S_017","Noch keine Links hinzugefügt"),("S_018","Rubrik"),
        ("S_019","Notizen"),("S_020","🌐  SEITE ÖFFNEN"),("S_021","☆ Zu Favoriten"),
        ("S_913","📝 Beschreibung ändern …"),("S_022","🔍 Logo suchen (Internet)"),("S_023","Bild ändern"),
        ("S_024","📁 Bilder-Ordner öffnen"),("S_025","Entfernen"),("S_026","Einstellungen"),
        ("S_027","Abbrechen"),
        ("S_028","Komplettansicht (alle Links als Kacheln)"),
        ("S_029","Zeigt alle Links auf einmal, nach Rubriken sortiert. Klick wählt einen Link aus, Doppelklick öffnet ihn im Browser."),
        ("S_030","Kachelgröße"),("S_031","Klein"),("S_032","Mittel"),("S_033","Groß"),
        ("S_034","Bildanpassung"),("S_035","Automatisch (alle gleich groß)"),("S_036","Originalformat (ganz anzeigen)"),
        ("S_037","Schriftart"),("S_038","Standard (Segoe UI)"),("S_039","Handschrift (Ink Free)"),
        ("S_040","Schreibschrift (Segoe Script)"),("S_041","Kalligrafie (Lucida Handwriting)"),
        ("S_042","Rubriken anzeigen und Reihenfolge festlegen (▲ ▼)"),("S_906","Reihenfolge zurücksetzen"),
        ("S_909","Eigene Rubrik hinzufügen (Namen eintippen)"),("S_910","＋ Rubrik"),
        ("S_911","🎬  Videodateien hinzufügen …"),("S_912","🎬 Video"),
        ("S_043","FPS anzeigen (Fußzeile)"),
        ("S_044","Zeigt die Bildrate der Programmoberfläche unten rechts an."),
        ("S_045","Hintergrundfarben"),
        ("S_046","Fenster (Hex-Wert oder Farbfeld)"),("S_047","Panels, Kopf- und Fußzeile"),
        ("S_048","Schriftfarbe (A = automatisch passend zum Hintergrund)"),
        ("S_049","Hex-Wert wie #FFE66D eintippen. Leer = automatisch"),
        ("S_050","Achtung: Diese Schrift ist auf der gewählten Panelfarbe schlecht lesbar."),
        ("S_051","Fenster-Transparenz"),
        ("S_052","Hintergrundbild"),("S_053","Bild wählen…"),
        ("S_054","Bild-Transparenz (Deckkraft des Bildes)"),("S_055","Panel-Deckkraft (niedriger = Bild scheint durch)"),
        ("S_056","Standardfarben"),
        ("S_057","Änderungen sind sofort sichtbar. Bei „A“ passt sich die Schrift automatisch an (z. B. dunkel bei Weiß)."),
        ("S_058","© 2027 Taltelio Calnovel. Alle Rechte vorbehalten. Weitergabe und Veröffentlichung sind nicht gestattet."),
        ("S_059","Hilfe und Kontakt"),("S_060","Hilfe"),("S_061","Anleitung"),
        ("S_062","Das Benutzerhandbuch mit Bildern und Schritt-für-Schritt-Erklärungen öffnet sich als PDF."),
        ("S_063","📖  Anleitung öffnen"),("S_064","Kontakt"),("S_065","E-Mail:"),
        ("S_066","✉  E-Mail schreiben"),("S_067","Adresse kopieren"),
        ("S_068","Bei Problemen"),
        ("S_069","Gab es eine Fehlermeldung? Öffne den Datenordner und hänge die Datei crash.log an deine E-Mail, falls sie dort liegt."),
        ("S_070","📁  Datenordner öffnen"),
        ("S_071","URL & Videos Manager by Taltelio Calnovel · Version 4.0\n© 2027 Taltelio Calnovel. Alle Rechte vorbehalten."),
        ("S_072","Schließen"),
        ("S_073","URL & Videos Manager – Aktivierung"),("S_074","Willkommen!"),
        ("S_075","Bitte gib beim ersten Start deinen Seriencode ein, um URL & Videos Manager zu aktivieren."),
        ("S_076","Beispiel: URLM-ABCD-EFGH-JKLM"),
        ("S_077","© 2027 Taltelio Calnovel – Eigentum des Urhebers. Weitergabe und Veröffentlichung sind nicht gestattet."),
        ("S_078","Aktivieren"),("S_079","Beenden"),
        ("S_080","Bild suchen"),("S_081","🔍 Suchen"),
        ("S_082","Tipp: Das Seitensymbol (Favicon) wird automatisch angeboten. Weitere Bilder findest du über die Google-Bildersuche."),
        ("S_083","Übernehmen"),("S_084","🌐 Google-Bildersuche"),("S_085","📋 Aus Zwischenablage"),
    };

    /// <summary>
    /// Lookup table from the German source text to its English text, used only when Language is
    /// "en". Keys use the default ordinal, case-sensitive comparison, so they must match the German
    /// text character for character, including emoji, doubled spaces, ellipsis characters and line
    /// breaks. If a key differs, T silently returns the German text. Adding a key twice makes the
    /// collection initializer throw while the type is initialized, so every member of Loc would
    /// then fail. Format templates must keep the same placeholder indices as their German keys,
    /// because F fills both with the same arguments.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        {"Version","Version"},
        {"🔑  Seriencode eingeben …","🔑  Enter serial code …"},
        {"Registrierte Version","Registered version"},
        {"Testversion abgelaufen","Trial expired"},
        {"Testversion","Trial version"},
        {"Nur in der registrierten Version. Seriencode im Menü Hilfe eingeben.","Registered version only. Enter your serial code in the Help menu."},
        {"Die Sicherung gibt es nur in der registrierten Version.\n\nDen Seriencode gibst du im Menü Hilfe ein.","Backup is available in the registered version only.\n\nEnter your serial code in the Help menu."},
        {"1 Tag","1 day"},{"{0} Tage","{0} days"},{"{0} Std.","{0} h"},{"{0} Min.","{0} min"},
        {"Testversion – noch {0}","Trial version – {0} left"},
        {"Willkommen! Du kannst URL & Videos Manager {0} Tage lang voll testen.\n\nDen Seriencode gibst du später im Menü Hilfe ein.","Welcome! You can test URL & Videos Manager with all features for {0} days.\n\nYou can enter your serial code later in the Help menu."},
        {"Die {0} Tage Testzeit sind abgelaufen. Bitte gib deinen Seriencode ein, um URL & Videos Manager weiter zu nutzen.","The {0}-day trial has ended. Please enter your serial code to keep using URL & Videos Manager."},
        {"Gib hier deinen Seriencode ein, um die Vollversion freizuschalten.","Enter your serial code here to unlock the full version."},
        {"Button-Farbe (A = Standard)","Button color (A = default)"},
        {"Hex-Wert wie #3B6EA8 eintippen. Leer = Standard","Type a hex value like #3B6EA8. Empty = default"},
        {"Automatisch","Automatic"},
        {"Einzelne Schriftfarben","Individual text colors"},
        {"Titel und Namen","Titles and names"},{"Beschriftungen","Labels"},
        {"Infotexte (Link-Info, Beschreibung)","Info texts (link info, description)"},
        {"Button-Beschriftung","Button text"},
        {"Leer = wie die Schriftfarbe oben","Empty = same as the text color above"},
        
        // Oberfläche
        {"Links durchsuchen", "Search links"},
        {"Sortierung", "Sort by"},
        {"Hinzugefügt", "Date added"},
        {"Zuletzt geöffnet", "Recently opened"},
        {"Meist geöffnet", "Most opened"},
        {"Bewertung", "Rating"},
        {"★ Favoriten", "★ Favorites"},
        {"＋ Link", "＋ Link"},
        {"☰ Mehr", "☰ More"},
        {"🔖  Lesezeichen importieren …", "🔖  Import bookmarks …"},
        {"💾  Sicherung erstellen …", "💾  Create backup …"},
        {"📂  Sicherung wiederherstellen …", "📂  Restore backup …"},
        {"⚙ Einstellungen", "⚙ Settings"},
        {"❓ Hilfe", "❓ Help"},
        
        {"Meine Links", "My links"},
        {"Noch keine Links hinzugefügt", "No links added yet"},
        {"Rubrik", "Category"},
        {"Notizen", "Notes"},
        {"🌐  SEITE ÖFFNEN", "🌐  OPEN PAGE"},
        {"☆ Zu Favoriten", "☆ Add to favorites"},
        {"★ Aus Favoriten entfernen", "★ Remove from favorites"},
        {"🔍 Logo suchen (Internet)", "🔍 Find logo (internet)"},
        {"Bild ändern", "Change image"},
        {"📁 Bilder-Ordner öffnen", "📁 Open images folder"},
        {"Entfernen", "Remove"},
        
        {"Einstellungen", "Settings"},
        {"Abbrechen", "Cancel"},
        {"📝 Beschreibung ändern …", "📝 Edit description …"},
        {"Beschreibung", "Description"},
        {"Beschreibung (ein paar Sätze, leer = keine Beschreibung)", "Description (a few sentences, empty = no description)"},
        
        {"Komplettansicht (alle Links als Kacheln)", "Full view (all links as tiles)"},
        {"Zeigt alle Links auf einmal, nach Rubriken sortiert. Klick wählt einen Link aus, Doppelklick öffnet ihn im Browser.", "Shows all links at once, sorted by category. Click selects a link, double-click opens it in the browser."},
        {"Kachelgröße", "Tile size"},
        {"Klein", "Small"},
        {"Mittel", "Medium"},
        {"Groß", "Large"},
        {"Bildanpassung", "Image fit"},
        {"Automatisch (alle gleich groß)", "Automatic (all the same size)"},
        {"Originalformat (ganz anzeigen)", "Original format (show whole image)"},
        {"Schriftart", "Font"},
        {"Standard (Segoe UI)", "Default (Segoe UI)"},
        {"Handschrift (Ink Free)", "Handwriting (Ink Free)"},
        {"Schreibschrift (Segoe Script)", "Script (Segoe Script)"},
        {"Kalligrafie (Lucida Handwriting)", "Calligraphy (Lucida Handwriting)"},
        {"Rubriken anzeigen und Reihenfolge festlegen (▲ ▼)", "Show categories and set their order (▲ ▼)"},
        {"Reihenfolge zurücksetzen", "Reset order"},
        {"Eigene Rubrik hinzufügen (Namen eintippen)", "Add your own category (type a name)"},
        {"＋ Rubrik", "＋ Category"},
        {"🎬  Videodateien hinzufügen …", "🎬  Add video files …"},
        {"🎬 Video", "🎬 Video"},
        {"Eigene Rubrik löschen", "Delete custom category"},
        {"Bitte einen Namen für die neue Rubrik eingeben.", "Please enter a name for the new category."},
        {"Diese Rubrik gibt es schon.", "This category already exists."},
        {"Mehr als 30 eigene Rubriken sind nicht möglich.", "More than 30 custom categories are not possible."},
        {"Rubrik „{0}“ löschen?\n\nDie Einträge darin bleiben erhalten und stehen danach unter „Ohne Rubrik“.", "Delete category “{0}”?\n\nThe entries in it are kept and will appear under “No category”."},
        {"Videodateien auswählen", "Select video files"},
        {"Videodatei", "Video file"},
        {"Video bearbeiten", "Edit video"},
        {"Die Datei wurde nicht gefunden:\n{0}", "The file was not found:\n{0}"},
        {"Nach oben", "Move up"},
        {"Nach unten", "Move down"},
        {"Rubrikfarbe wählen", "Choose category color"},
        {"Standardfarbe", "Default color"},
        {"Rubrik-Überschriften (A = Standard)", "Category headings (A = default)"},
        {"Einzelne Rubriken können oben in der Rubrikliste über das Farbfeld eine eigene Farbe bekommen.", "Individual categories can get their own color above in the category list via the color box."},
        {"FPS anzeigen (Fußzeile)", "Show FPS (footer)"},
        {"Zeigt die Bildrate der Programmoberfläche unten rechts an.", "Shows the frame rate of the program window at the bottom right."},
        {"Hintergrundfarben", "Background colors"},
        {"Fenster (Hex-Wert oder Farbfeld)", "Window (hex value or color swatch)"},
        {"Panels, Kopf- und Fußzeile", "Panels, header and footer"},
        {"Schriftfarbe (A = automatisch passend zum Hintergrund)", "Text color (A = automatically matches the background)"},
        {"Hex-Wert wie #FFE66D eintippen. Leer = automatisch", "Type a hex value like #FFE66D. Empty = automatic"},
        {"Achtung: Diese Schrift ist auf der gewählten Panelfarbe schlecht lesbar.", "Warning: this text color is hard to read on the chosen panel color."},
        {"Fenster-Transparenz", "Window transparency"},
        {"Hintergrundbild", "Background image"},
        {"Bild wählen…", "Choose image…"},
        {"Bild-Transparenz (Deckkraft des Bildes)", "Image transparency (opacity of the image)"},
        {"Panel-Deckkraft (niedriger = Bild scheint durch)", "Panel opacity (lower = image shows through)"},
        {"Standardfarben", "Default colors"},
        {"Änderungen sind sofort sichtbar. Bei „A“ passt sich die Schrift automatisch an (z. B. dunkel bei Weiß).", "Changes are visible immediately. With “A” the text color adapts automatically (e.g. dark on white)."},
        {"© 2027 Taltelio Calnovel. Alle Rechte vorbehalten. Weitergabe und Veröffentlichung sind nicht gestattet.", "© 2027 Taltelio Calnovel. All rights reserved. Sharing and publishing are not permitted."},
        {"Sprache", "Language"},
        {"Hilfe und Kontakt", "Help and contact"},
        {"Hilfe", "Help"},
        {"Anleitung", "Manual"},
        {"Das Benutzerhandbuch mit Bildern und Schritt-für-Schritt-Erklärungen öffnet sich als PDF.", "The user manual with pictures and step-by-step instructions opens as a PDF (currently available in German only)."},
        {"📖  Anleitung öffnen", "📖  Open manual"},
        {"Kontakt", "Contact"},
        {"E-Mail:", "Email:"},
        {"✉  E-Mail schreiben", "✉  Write an email"},
        {"Adresse kopieren", "Copy address"},
        {"Bei Problemen", "If you have problems"},
        {"Gab es eine Fehlermeldung? Öffne den Datenordner und hänge die Datei crash.log an deine E-Mail, falls sie dort liegt.", "Was there an error message? Open the data folder and attach the file crash.log to your email, if it is there."},
        {"📁  Datenordner öffnen", "📁  Open data folder"},
        {"URL & Videos Manager by Taltelio Calnovel · Version 4.0\n© 2027 Taltelio Calnovel. Alle Rechte vorbehalten.", "URL & Videos Manager by Taltelio Calnovel · Version 4.0\n© 2027 Taltelio Calnovel. All rights reserved."},
        {"Schließen", "Close"},
        {"URL & Videos Manager – Aktivierung", "URL & Videos Manager – Activation"},
        {"Willkommen!", "Welcome!"},
        {"Bitte gib beim ersten Start deinen Seriencode ein, um URL & Videos Manager zu aktivieren.", "Please enter your serial code on first start to activate URL & Videos Manager."},
        {"Beispiel: URLM-ABCD-EFGH-JKLM", "Example: URLM-ABCD-EFGH-JKLM"},
        {"© 2027 Taltelio Calnovel – Eigentum des Urhebers. Weitergabe und Veröffentlichung sind nicht gestattet.", "© 2027 Taltelio Calnovel – property of the author. Sharing and publishing are not permitted."},
        {"Aktivieren", "Activate"},
        {"Beenden", "Exit"},
        {"Bild suchen", "Find image"},
        {"🔍 Suchen", "🔍 Search"},
        {"Tipp: Das Seitensymbol (Favicon) wird automatisch angeboten. Weitere Bilder findest du über die Google-Bildersuche.", "Tip: the site icon (favicon) is offered automatically. More images can be found via Google image search."},
        {"Übernehmen", "Apply"},
        {"🌐 Google-Bildersuche", "🌐 Google image search"},
        {"📋 Aus Zwischenablage", "📋 From clipboard"},
        
        // Direkt programmierte Texte (MessageBox-Titel, Status und Standard-Daten)
        {"Keine Links in den gewählten Rubriken", "No links in the selected categories"},
        {"Link aus der Liste auswählen", "Select a link from the list"},
        {"{0} Link(s)", "{0} link(s)"},
        {"{0} Stern(e)", "{0} star(s)"},
        {"Sicherung", "Backup"},
        {"Sicherung erstellen", "Create backup"},
        {"Sicherung (*.zip)|*.zip", "Backup (*.zip)|*.zip"},
        {"URLManager_Sicherung_{0:yyyy-MM-dd}.zip", "URLManager_Backup_{0:yyyy-MM-dd}.zip"},
        {"Sicherung gespeichert:\n{0}\n\nEnthalten: {1} Link(s), Einstellungen und Bilder.", "Backup saved:\n{0}\n\nContains: {1} link(s), settings and images."},
        {"Die Sicherung ist fehlgeschlagen:\n", "The backup failed:\n"},
        {"Sicherung auswählen", "Choose backup"},
        {"Die aktuelle Linkliste und die Einstellungen werden durch die Sicherung ersetzt.\n\nFortfahren?", "The current link list and settings will be replaced by the backup.\n\nContinue?"},
        {"Sicherung wiederherstellen", "Restore backup"},
        {"Wiederhergestellt: {0} Link(s).", "Restored: {0} link(s)."},
        {"Die Wiederherstellung ist fehlgeschlagen:\n", "The restore failed:\n"},
        {"Keine Beschreibung vorhanden.", "No description available."},
        {"Startfehler", "Launch error"},
        {"„{0}“ aus der Liste entfernen?", "Remove “{0}” from the list?"},
        {"Bitte zuerst einen Link auswählen.", "Please select a link first."},
        {"Vorschaubild auswählen", "Choose preview image"},
        {"Bilder|*.jpg;*.jpeg;*.png;*.bmp;*.webp|Alle Dateien|*.*", "Images|*.jpg;*.jpeg;*.png;*.bmp;*.webp|All files|*.*"},
        {"Bilder-Ordner", "Images folder"},
        {"Noch nie geöffnet", "Never opened"},
        {"Geöffnet: {0} Mal", "Opened: {0} time(s)"},
        {"  ·  Zuletzt: {0:dd.MM.yyyy}", "  ·  Last: {0:yyyy-MM-dd}"},
        {"✏  Bearbeiten …", "✏  Edit …"},
        {"📋  Adresse kopieren", "📋  Copy address"},
        {"Link hinzufügen", "Add link"},
        {"Link bearbeiten", "Edit link"},
        {"Webadresse (z. B. https://www.beispiel.de)", "Web address (e.g. https://www.example.com)"},
        {"Name (leer = automatisch aus der Adresse)", "Name (empty = taken from the address)"},
        {"Speichern", "Save"},
        {"Bitte eine gültige Webadresse eingeben (z. B. https://www.beispiel.de).", "Please enter a valid web address (e.g. https://www.example.com)."},
        {"Diese Adresse ist schon in der Liste.", "This address is already in the list."},
        {"✔ Adresse kopiert", "✔ Address copied"},
        {"Die Webadresse ist ungültig. Mit „Bearbeiten“ kannst du sie korrigieren.", "The web address is invalid. Use “Edit” to correct it."},
        {"Lesezeichen-Datei auswählen", "Choose bookmarks file"},
        {"Lesezeichen (*.html;*.htm)|*.html;*.htm|Alle Dateien (*.*)|*.*", "Bookmarks (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*"},
        {"Lesezeichen importieren", "Import bookmarks"},
        {"In dieser Datei wurden keine Lesezeichen gefunden.", "No bookmarks were found in this file."},
        {"Keine neuen Links: alle {0} Adressen sind schon in der Liste.", "No new links: all {0} addresses are already in the list."},
        {"{0} Link(s) importiert, {1} schon vorhanden.\n\nDie Seitensymbole werden jetzt im Hintergrund geladen. Du kannst weiterarbeiten.", "{0} link(s) imported, {1} already present.\n\nThe site icons are now loading in the background. You can keep working."},
        {"Favicon wird geladen …", "Loading favicon …"},
        {"Seitensymbol: {0}", "Site icon: {0}"},
        {"Das Seitensymbol (Favicon) wird angeboten. Anklicken und „Übernehmen“, oder ein Logo im Internet suchen.", "The site icon (favicon) is offered. Click it and press “Apply”, or search for a logo on the internet."},
        {"Das Seitensymbol konnte nicht geladen werden (offline?). Du kannst ein Logo im Internet suchen oder eine eigene Datei wählen.", "The site icon could not be loaded (offline?). You can search for a logo on the internet or choose your own file."},
        {"Arbeit & Büro", "Work & office"},
        {"Technik & IT", "Tech & IT"},
        {"Server & Netzwerk", "Servers & network"},
        {"Soziale Medien", "Social media"},
        {"Nachrichten", "News"},
        {"Video & Musik", "Video & music"},
        {"Shopping", "Shopping"},
        {"Finanzen & Banking", "Finance & banking"},
        {"Lernen & Wissen", "Learning & knowledge"},
        {"Reisen & Karten", "Travel & maps"},
        {"Spiele", "Games"},
        {"Behörden & Service", "Authorities & services"},
        {"Ohne Rubrik", "No category"},
        {"(kein Bild)", "(no image)"},
        {"Hintergrundbild auswählen", "Choose background image"},
        {"Die Anleitung ({0}) wurde im Programmordner nicht gefunden.\n\nBitte installiere das Programm neu oder schreibe an {1}.", "The manual ({0}) was not found in the program folder.\n\nPlease reinstall the program or write to {1}."},
        {"Die Anleitung konnte nicht geöffnet werden:\n", "The manual could not be opened:\n"},
        {"\n\nTipp: Du brauchst ein Programm, das PDF-Dateien öffnet (z. B. Microsoft Edge).", "\n\nTip: you need a program that opens PDF files (e.g. Microsoft Edge)."},
        {"Es ist kein E-Mail-Programm eingerichtet. Kopiere die Adresse und schreibe in deinem Postfach.", "No email program is set up. Copy the address and write from your mailbox."},
        {"E-Mail-Adresse kopiert.", "Email address copied."},
        {"Kopieren nicht möglich. Markiere die Adresse und kopiere sie mit Strg + C.", "Copying failed. Select the address and copy it with Ctrl + C."},
        {"Datenordner", "Data folder"},
        {"Dieser Seriencode ist ungültig. Bitte prüfe die Eingabe.", "This serial code is invalid. Please check your input."},
        {"Der Code konnte nicht gespeichert werden: ", "The code could not be saved: "},
        {"Suche läuft …", "Searching …"},
        {"Nichts gefunden. Versuche den englischen Namen, oder nutze die Google-Bildersuche bzw. die Zwischenablage.", "Nothing found. Try the English name, or use the Google image search or the clipboard."},
        {"{0} Treffer – Bild anklicken und „Übernehmen“ (oder Doppelklick).", "{0} result(s) – click an image and press “Apply” (or double-click)."},
        {"Die Suche ist fehlgeschlagen (Internetverbindung?). Du kannst stattdessen die Google-Bildersuche nutzen.", "The search failed (internet connection?). You can use the Google image search instead."},
        {"Bitte zuerst ein Bild aus der Liste anklicken.", "Please click an image in the list first."},
        {"Speichern fehlgeschlagen: ", "Saving failed: "},
        {"Die Linkliste konnte nicht gelesen werden:\n{0}\n\nDie bisherige Liste bleibt erhalten in:\n{1}", "The link list could not be read:\n{0}\n\nThe previous list is kept in:\n{1}"},
        {"Im Browser: Bild mit Rechtsklick → „Bild kopieren“, dann hier auf „Aus Zwischenablage“ klicken.", "In the browser: right-click the image → “Copy image”, then click “From clipboard” here."},
        {"Browser konnte nicht geöffnet werden: ", "The browser could not be opened: "},
        {"Bild wird geladen …", "Loading image …"},
        {"Unter dieser Adresse wurde kein Bild gefunden.", "No image was found at this address."},
        {"In der Zwischenablage ist kein Bild. Kopiere ein Bild (Rechtsklick → „Bild kopieren“) und versuche es erneut.", "There is no image on the clipboard. Copy an image (right-click → “Copy image”) and try again."},
        {"Zwischenablage konnte nicht gelesen werden: ", "The clipboard could not be read: "},
        {"Unerwarteter Fehler:\n\n{0}\n\nDetails: {1}", "Unexpected error:\n\n{0}\n\nDetails: {1}"}
    };
}

/// <summary>Wandelt die Rubrik-Schlüssel der Bindings in die Anzeigesprache um.</summary>
public class CategoryNameConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Category names are stored in German and translated only for display. For example, "Spiele"
    /// is shown as "Games" when the language is English. A null or non-string value becomes an
    /// empty string before the lookup. The converter reads Loc.Language when a binding updates, so
    /// already bound values change only when the binding is re-evaluated.
    /// </summary>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        Loc.T(value as string ?? "");
    /// <summary>
    /// Conversion back is not supported, so this converter only works in one-way bindings. A TwoWay
    /// binding that tries to write back will throw NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new System.NotSupportedException();
}
