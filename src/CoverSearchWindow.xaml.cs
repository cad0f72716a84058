/*
 * Collects candidate images for one link and lets the user pick one. When the window loads with an
 * http or https address, it downloads the site's favicon through CoverService and lists it. The
 * Google button opens an image search for the link name in the browser. The clipboard button saves
 * a copied image as PNG and lists it. Each list entry keeps its saved file path in Tag, and Apply
 * or a double-click copies that path into ResultPath and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameExplorerLite;

/// <summary>Bild für einen Link finden: Seitensymbol, Google-Bildersuche im Browser oder Zwischenablage.</summary>
public partial class CoverSearchWindow : Window
{
    private readonly string name;
    public string ResultPath { get; private set; } = "";

    public CoverSearchWindow(string name, string path)
    {
        InitializeComponent();
        this.name = name;
        HeaderText.Text = name;
        // The download starts only after the window is shown, so the status text stays visible
        // while it runs.
        Loaded += async (_, _) => await OfferFaviconAsync(path);
    }

    /// <summary>Bei einer Webadresse das Seitensymbol laden und anbieten.</summary>
    private async Task OfferFaviconAsync(string path)
    {
        // Only absolute http or https addresses get a favicon; a file path or mailto: returns here
        // and leaves the status text unchanged.
        if (!Uri.TryCreate(path, UriKind.Absolute, out Uri? u)
            || (u.Scheme != Uri.UriSchemeHttp && u.Scheme != Uri.UriSchemeHttps)) return;
        StatusText.Text = Loc.T("Favicon wird geladen …");
        string file = await CoverService.SaveFaviconAsync(path, name);
        // SaveFaviconAsync returns null on a failed request, an error status or bytes that match
        // no known image format.
        if (file == null)
        {
            StatusText.Text = Loc.T("Das Seitensymbol konnte nicht geladen werden (offline?). Du kannst ein Logo im Internet suchen oder eine eigene Datei wählen.");
            return;
        }
        Offer(file, Loc.F("Seitensymbol: {0}", UrlTools.NameFromUrl(path)));
        StatusText.Text = Loc.T("Das Seitensymbol (Favicon) wird angeboten. Anklicken und „Übernehmen“, oder ein Logo im Internet suchen.");
    }

    /// <summary>Ein Bild als Eintrag in die Liste stellen.</summary>
    private void Offer(string file, string caption)
    {
        var panel = new StackPanel { Width = 140, Margin = new Thickness(4) };
        panel.Children.Add(new Image { Source = MainWindow.LoadBitmap(file), Height = 110, Stretch = Stretch.Uniform });
        panel.Children.Add(new TextBlock { Text = caption, TextAlignment = TextAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 4, 0, 0) });
        // Tag holds the saved file path that Apply_Click hands back through ResultPath.
        ResultList.Items.Add(new ListBoxItem { Content = panel, Tag = file });
    }

    private void Google_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The name is escaped so that spaces or an ampersand in it cannot break the query
            // string.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "https://www.google.com/search?tbm=isch&q=" + Uri.EscapeDataString(name)) { UseShellExecute = true });
            StatusText.Text = Loc.T("Im Browser: Bild mit Rechtsklick → „Bild kopieren“, dann hier auf „Aus Zwischenablage“ klicken.");
        }
        catch (Exception ex) { StatusText.Text = Loc.T("Browser konnte nicht geöffnet werden: ") + ex.Message; }
    }

    private void Clipboard_Click(object sender, RoutedEventArgs e)
    {
        BitmapSource image;
        // Reading the clipboard can throw, so the error goes to the status text instead of leaving
        // the handler.
        try { image = Clipboard.ContainsImage() ? Clipboard.GetImage() : null; }
        catch (Exception ex) { StatusText.Text = Loc.T("Zwischenablage konnte nicht gelesen werden: ") + ex.Message; return; }
        if (image == null)
        {
            StatusText.Text = Loc.T("In der Zwischenablage ist kein Bild. Kopiere ein Bild (Rechtsklick → „Bild kopieren“) und versuche es erneut.");
            return;
        }
        // SavePng picks a free file name such as Name_2.png, so the file of an earlier entry is
        // not overwritten.
        try { Offer(CoverService.SavePng(image, name), Loc.T("📋 Aus Zwischenablage")); }
        catch (Exception ex) { StatusText.Text = Loc.T("Speichern fehlgeschlagen: ") + ex.Message; }
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        if (ResultList.SelectedItem is not ListBoxItem item)
        {
            StatusText.Text = Loc.T("Bitte zuerst ein Bild aus der Liste anklicken.");
            return;
        }
        ResultPath = (string)item.Tag;
        DialogResult = true;
    }

    private void ResultList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The dialog is applied only when an item is selected, so a double-click on empty list
        // space does nothing.
        if (ResultList.SelectedItem != null) Apply_Click(sender, e);
    }
}
