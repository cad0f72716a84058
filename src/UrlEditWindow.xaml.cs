/*
 * Runs a dialog that collects a name, address and category for a link or video entry and hands
 * them back through the Result properties once Save succeeds. When the dialog loads with an
 * address, or the address box loses focus, SuggestFromUrl normalizes the address, fills an empty
 * name and, unless the user picked a category by hand, selects a guessed category. UrlTools
 * supplies the shared helpers: address validation, host-based naming, substring-based category
 * guessing and a parser for Netscape-format bookmark HTML that tracks nested folders on a stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GameExplorerLite;

/// <summary>Dialog for managing a web link or a video entry.</summary>
public partial class UrlEditWindow : Window
{
    /// <summary>
    /// Blocks the automatic category guess once true; it is set at construction when editing an
    /// entry that already has a category, and later by a selection made through the open drop-down.
    /// </summary>
    private bool categoryTouched;                    // did the user pick a category himself?
    private readonly bool isFile;                    // video edit: name/category only, no URL suggestion
    public string ResultName { get; private set; } = "";
    public string ResultUrl { get; private set; } = "";
    public string ResultCategory { get; private set; } = "";

    public UrlEditWindow(IEnumerable<string> categories, string name = "", string url = "",
        string category = "", bool edit = false, bool isFile = false)
    {
        InitializeComponent();
        this.isFile = isFile;
        Title = Loc.T(edit ? "Link bearbeiten" : "Link hinzufügen");
        HeaderText.Text = Title;
        UrlLabel.Text = Loc.T("Webadresse (z. B. https://www.beispiel.de)");
        NameLabel.Text = Loc.T("Name (leer = automatisch aus der Adresse)");
        CategoryLabel.Text = Loc.T("Rubrik");
        SaveButton.Content = Loc.T("Speichern");
        CancelButton.Content = Loc.T("Abbrechen");
        if (isFile)
        {
            UrlLabel.Text = Loc.T("Videodatei");
            UrlBox.IsReadOnly = true;                  // fixed path
            Title = Loc.T("Video bearbeiten");
            HeaderText.Text = Title;
            NameLabel.Text = Loc.T("Name");
        }
        foreach (string cat in categories)
            CategoryBox.Items.Add(new ComboBoxItem { Content = Loc.T(cat), Tag = cat });
        // An empty category selects the item tagged "Ohne Rubrik"; if no item carries the wanted
        // tag, the first item is used, so categories must hold at least one entry or Items[0]
        // throws.
        var wanted = string.IsNullOrEmpty(category) ? "Ohne Rubrik" : category;
        var found = CategoryBox.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == wanted);
        CategoryBox.SelectedItem = found ?? CategoryBox.Items[0];
        // A new entry, or an edited one without a category, stays open to guessing; an edited
        // entry's stored category counts as a deliberate choice.
        categoryTouched = edit && !string.IsNullOrEmpty(category);
        // Programmatic SelectedItem changes, here and in SuggestFromUrl, happen with the drop-down
        // closed, so they do not set the flag.
        CategoryBox.SelectionChanged += (_, _) => { if (CategoryBox.IsDropDownOpen) categoryTouched = true; };   // only manual picks
        UrlBox.Text = url;
        NameBox.Text = name;
        Loaded += (_, _) =>
        {
            UrlBox.Focus();
            UrlBox.SelectAll();
            // Running the suggestion on an existing address only fills blanks, because
            // SuggestFromUrl replaces the name only when it is empty.
            if (url.Length > 0) SuggestFromUrl();          // editing suggests too (keeps good name)
        };
    }

    private void SuggestFromUrl()
    {
        // Video entries keep a fixed path, so no name or category is suggested from it.
        if (isFile) return;
        string? n = UrlTools.Normalize(UrlBox.Text);
        if (n is null) return;
        if (string.IsNullOrWhiteSpace(NameBox.Text)) NameBox.Text = UrlTools.NameFromUrl(n);
        if (!categoryTouched)
        {
            string guess = UrlTools.GuessCategory(n);
            // An empty guess means no hint matched, and a guess with no matching item leaves the
            // current selection unchanged.
            if (guess.Length > 0)
            {
                var item = CategoryBox.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == guess);
                if (item is not null) CategoryBox.SelectedItem = item;
            }
        }
    }

    private void UrlBox_LostFocus(object sender, RoutedEventArgs e) => SuggestFromUrl();

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // For a video the path is taken unchecked and is never null, so the error branch below
        // applies only to web links.
        string? norm = isFile ? UrlBox.Text : UrlTools.Normalize(UrlBox.Text);
        if (norm is null)
        {
            ErrorText.Text = Loc.T("Bitte eine gültige Webadresse eingeben (z. B. https://www.beispiel.de).");
            UrlBox.Focus();
            UrlBox.SelectAll();
            return;
        }
        string name = NameBox.Text.Trim();
        if (name.Length == 0)
            name = isFile ? System.IO.Path.GetFileNameWithoutExtension(norm) : UrlTools.NameFromUrl(norm);
        string cat = (CategoryBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "Ohne Rubrik";
        ResultUrl = norm;
        ResultName = name;
        // The "Ohne Rubrik" item is reported as an empty category, the same form the constructor
        // maps back to that item.
        ResultCategory = cat == "Ohne Rubrik" ? "" : cat;
        DialogResult = true;
    }
}

/// <summary>URL validation, autocomplete and category guessing.</summary>
public static class UrlTools
{
    public static string? Normalize(string input)        // trimmed URL or null if invalid
    {
        string s = (input ?? "").Trim();
        // Any inner whitespace makes the input invalid rather than being stripped.
        if (s.Length == 0 || s.Any(char.IsWhiteSpace)) return null;
        if (s.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))   // bookmark export (mailto:…)
            return s.Length > 7 ? s : null;
        if (!s.Contains("://", StringComparison.Ordinal)) s = "https://" + s;
        if (!Uri.TryCreate(s, UriKind.Absolute, out Uri? u)) return null;
        if (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps && u.Scheme != Uri.UriSchemeFtp) return null;
        // A host must contain a dot, be "localhost" or parse as an IP address; brackets are
        // trimmed so IPv6 literals like "[::1]" parse.
        if (string.IsNullOrEmpty(u.Host)) return null;
        // plain single words ("test") are no valid targets — also the email-typo guard
        if (!u.Host.Contains('.') && !u.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            && !System.Net.IPAddress.TryParse(u.Host.Trim('[', ']'), out _)) return null;   // accepts IP hosts (http://192.168.0.1:8080)
        return s;
    }

    public static string NameFromUrl(string url)          // "https://www.example.com/x" → "example.com"
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? u)) return url;
        string host = u.Host;
        return host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? host[4..] : host;
    }

    private static readonly (string Category, string[] Hints)[] CategoryHints =
    {
        ("Arbeit & Büro", new[] { "office.com", "office365", "outlook", "teams.microsoft", "docs.google",
            "drive.google", "mail.google", "calendar.google", "slack.", "zoom.us", "notion.", "trello",
            "atlassian", "jira", "dropbox", "onedrive", "sharepoint", "gmx.", "web.de", "proton.me",
            "canva", "asana", "monday.com" }),
        ("Server & Netzwerk", new[] { "localhost", "router", "fritz.box", "fritz.", "synology", "qnap",
            "proxmox", "unifi", "pfsense", "opnsense", "truenas", "vmware", "esxi", "nextcloud", "pihole",
            "portainer", ".local", ".lan", "speedport" }),
        ("Soziale Medien", new[] { "facebook", "instagram", "twitter", "/x.com", ".x.com", "linkedin", "tiktok", "reddit",
            "pinterest", "xing.", "whatsapp", "telegram", "discord", "mastodon", "snapchat", "threads.net" }),
        ("Video & Musik", new[] { "youtube", "youtu.be", "netflix", "spotify", "twitch", "vimeo", "disneyplus",
            "primevideo", "soundcloud", "deezer", "dazn", "joyn", "mediathek", "zdf.de", "apple.com/music", "tidal" }),
        ("Shopping", new[] { "amazon", "ebay", "otto.de", "zalando", "kleinanzeigen", "aliexpress", "idealo",
            "mediamarkt", "saturn.de", "etsy", "lidl", "ikea", "temu", "shop" }),
        ("Finanzen & Banking", new[] { "paypal", "bank", "sparkasse", "volksbank", "comdirect", "ing.de", "n26",
            "finanzen", "boerse", "consorsbank", "dkb.", "postbank", "visa.", "mastercard", "trade", "versicherung" }),
        ("Spiele", new[] { "steampowered", "steamcommunity", "epicgames", "gog.com", "gamestar", "battle.net",
            "ubisoft", "itch.io", "roblox", "minecraft", "ign.com", "playstation", "xbox", "nintendo" }),
        ("Technik & IT", new[] { "github", "gitlab", "stackoverflow", "microsoft", "azure", "heise", "golem",
            "chip.de", "cloudflare", "docker", "npmjs", "nuget", "linux", "ubuntu", "python.org", "stackexchange",
            "superuser", "computerbase" }),
        ("Lernen & Wissen", new[] { "wikipedia", "khanacademy", "udemy", "coursera", "duolingo", "wolframalpha",
            "leo.org", "dict.cc", "deepl", "wikihow", "bildung", "uni-", "lernen" }),
        ("Reisen & Karten", new[] { "maps.", "openstreetmap", "booking.com", "tripadvisor", "airbnb", "bahn.de",
            "lufthansa", "skyscanner", "holidaycheck", "flixbus", "urlaub", "reise" }),
        ("Nachrichten", new[] { "spiegel", "tagesschau", "zeit.de", "faz.net", "welt.de", "bild.de", "n-tv",
            "focus.de", "stern.de", "sueddeutsche", "bbc.", "cnn.", "nytimes", "reuters", "t-online", "tagesspiegel",
            "heute.de", "news" }),
        ("Behörden & Service", new[] { ".gov", "bund.de", "elster", "finanzamt", "arbeitsagentur",
            "rentenversicherung", "dhl.", "post.de", "hermes", "ups.com", "dpd.", "gls-", "krankenkasse",
            "tuev", "adac", "behoerde" }),
    };

    public static string GuessCategory(string url)        // conservative: only on clear hints
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? u)) return "";
        string full = ("/" + u.Host + u.AbsolutePath).ToLowerInvariant();   // "/" marks the host start: "/x.com" ≠ netflix.com
        // IP-address hosts are classed as server addresses before any hint is checked.
        if (System.Net.IPAddress.TryParse(u.Host.Trim('[', ']'), out _)) return "Server & Netzwerk";
        foreach (var (category, hints) in CategoryHints)
            if (hints.Any(h => full.Contains(h, StringComparison.Ordinal))) return category;
        return "";
    }

    // ----- Firefox/Chrome bookmark import (Netscape format) -----
    private static readonly System.Text.RegularExpressions.Regex Token = new(
        "<H3[^>]*>(?<folder>.*?)</H3>|<DL[^>]*>|</DL>"
        + "|<A\\s[^>]*?HREF\\s*=\\s*\"(?<href>[^\"]*)\"[^>]*>(?<title>.*?)</A>",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase
        | System.Text.RegularExpressions.RegexOptions.Singleline
        | System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// An H3 title is held as pending until the next DL opens, which pushes it as the current
    /// folder; each closing DL pops one level, and each link takes the innermost folder's name, or
    /// "" at the top level.
    /// </summary>
    public static List<(string Name, string Url, string Folder)> ParseBookmarks(string html)
    {
        var result = new List<(string, string, string)>();
        var folders = new Stack<string>();
        string pending = "";
        foreach (System.Text.RegularExpressions.Match m in Token.Matches(html))
        {
            string tok = m.Value;
            // Tags inside the folder title are stripped and HTML entities decoded before trimming.
            if (m.Groups["folder"].Success)
                pending = System.Net.WebUtility.HtmlDecode(
                    System.Text.RegularExpressions.Regex.Replace(m.Groups["folder"].Value, "<.*?>", "")).Trim();
            else if (tok.StartsWith("<DL", StringComparison.OrdinalIgnoreCase))
            { folders.Push(pending); pending = ""; }
            else if (tok.StartsWith("</DL", StringComparison.OrdinalIgnoreCase))
            { if (folders.Count > 0) folders.Pop(); }
            else if (m.Groups["href"].Success)
            {
                // Links whose address fails Normalize are skipped, so the result can be shorter
                // than the number of anchors.
                string? url = Normalize(System.Net.WebUtility.HtmlDecode(m.Groups["href"].Value));
                if (url is null) continue;
                string name = System.Net.WebUtility.HtmlDecode(
                    System.Text.RegularExpressions.Regex.Replace(m.Groups["title"].Value, "<.*?>", "")).Trim();
                if (name.Length == 0) name = NameFromUrl(url);
                // Only the innermost folder name is recorded, not the full folder path.
                string folder = folders.Count > 0 ? folders.Peek() : "";
                result.Add((name, url, folder));
            }
        }
        // Entries keep document order, and duplicate addresses are not merged.
        return result;
    }
}
