/*
 * Dialog that edits a working copy of the application settings: colours, font, tile size,
 * opacities, background image, and the order, visibility and colours of categories. Most edits
 * take effect at once because PreviewTheme pushes the copy into App.ApplyTheme and the owner's
 * background image; font and window opacity are applied directly instead. Swatch rows are built in
 * code, each Border carries its hex string in Tag, and MarkSelected highlights the Border whose
 * Tag matches the current value. The updatingText flag stops programmatic text-box writes from
 * being handled as typing, and ready stops control events raised during construction from
 * previewing. Ok_Click writes everything back and sets accepted; otherwise OnClosed reapplies the
 * stored settings.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using media = System.Windows.Media;

namespace GameExplorerLite;

/// <summary>Einstellungen mit sofortiger Vorschau; nur OK übernimmt die Farben.</summary>
public partial class SettingsWindow : Window
{
    /// <summary>Freie Farbvorgaben für Helligkeit, alle als #RRGGBB.</summary>
    static readonly string[] BackgroundPresets =
        { "#FFFFFF", "#111111", "#2B2B2B", "#0D1B2A", "#10231A", "#1F1230", "#2A1010" };
    /// <summary>
    /// Panel presets, passed to BuildSwatches with isBackground false, so a click goes to
    /// panelColor.
    /// </summary>
    static readonly string[] PanelPresets =
        { "#FFFFFF", "#191919", "#353535", "#14263A", "#16301F", "#2A1A40", "#3A1A1A" };
    /// <summary>
    /// The leading empty entry is the "A" (automatic) swatch. These presets are shared by the main
    /// text colour row and all four role rows.
    /// </summary>
    static readonly string[] TextPresets =
        { "", "#FFFFFF", "#FFE66D", "#7CC4FF", "#8CF0B4", "#FF9EC4", "#FFB067", "#000000" };

    /// <summary>
    /// The stored settings. The window edits only its own copies and writes back to this object in
    /// Ok_Click; OnClosed reads it to undo previews.
    /// </summary>
    private readonly AppSettings settings;

    /// <summary>
    /// The fields declared below are initialised before this body runs, so roleSwatches, roleHex,
    /// buttonSwatches and catHeadSwatches already exist here.
    /// </summary>
    public SettingsWindow(AppSettings settings)
    {
        InitializeComponent();
        this.settings = settings;
        // The collections are copied so that adding, deleting or recolouring categories leaves
        // settings untouched until OK. A null colour map becomes an empty one.
        catColors = new Dictionary<string, string>(settings.CategoryColors ?? new());
        customCats = new List<string>(settings.CustomCategories);
        bgColor = settings.BackgroundColor;
        panelColor = settings.PanelColor;
        // Null colours become "", the value every row treats as automatic or default and the Tag
        // of the "A" swatch, so MarkSelected can match it.
        textColor = settings.TextColor ?? "";
        // There are always exactly four role slots, in the same order Ok_Click uses: title, label,
        // info and button text colour.
        roleColors = new[] { "", "", "", "" };
        var sourceRoles = settings.RoleColors;
        for (int i = 0; i < roleColors.Length; i++)
            roleColors[i] = sourceRoles[i] ?? "";
        buttonBack = settings.ButtonBackColor ?? "";
        catHeadColor = settings.CategoryHeadColor ?? "";
        imagePath = settings.BackgroundImage;
        // Caps the dialog height at 95% of the desktop work area, so a 1040-pixel-high work area
        // allows 988 pixels.
        MaxHeight = SystemParameters.WorkArea.Height * 0.95;

        FullViewCheck.IsChecked = settings.FullView;
        FpsCheck.IsChecked = settings.ShowFps;
        var fontIndex = Array.IndexOf(App.FontKeys, settings.AppFont);
        // An unknown stored font key gives IndexOf -1, so the box falls back to the second entry.
        FontBox.SelectedIndex = fontIndex < 0 ? 1 : fontIndex;
        LangBox.SelectedIndex = Loc.Language == "en" ? 1 : 0;
        // The stored size is bucketed: 150 or less selects 0, 151 to 200 selects 1, anything
        // larger selects 2. Ok_Click maps these back to 130, 170 and 230, so a stored 180 is saved
        // as 170.
        TileSizeBox.SelectedIndex = settings.TileSize <= 150 ? 0 : settings.TileSize <= 200 ? 1 : 2;
        ImageFitBox.SelectedIndex = settings.ImageFit == "Fit" ? 1 : 0;
        // On this first call CategoryPanel is empty, so BuildCategoryRows takes the checkbox
        // states from settings.VisibleCategories.
        BuildCategoryRows(settings.OrderedCategories());
        BuildSwatches(BgSwatches, BackgroundPresets, true);
        BuildSwatches(PanelSwatches, PanelPresets, false);
        BuildTextSwatches();
        BuildRoleRows();
        BuildButtonRow();
        BuildCategoryHeadRow();
        // Runs after all rows are built, so the role, button and text-colour controls all show
        // their starting values.
        RefreshColorControls();
        // Sliders work in percent. The stored opacity is clamped first, so 0.3 becomes 0.4 and
        // then 40. Because ready is still false, the ValueChanged handlers fired here skip
        // previewing.
        OpacitySlider.Value = Math.Round(Math.Clamp(settings.WindowOpacity, 0.4, 1.0) * 100);
        OpacityText.Text = $"{OpacitySlider.Value:0} %";
        ImageOpacitySlider.Value = Math.Round(Math.Clamp(settings.BackgroundImageOpacity, 0.05, 1.0) * 100);
        ImageOpacityText.Text = $"{ImageOpacitySlider.Value:0} %";
        PanelOpacitySlider.Value = Math.Round(Math.Clamp(settings.PanelOpacity, 0.2, 1.0) * 100);
        PanelOpacityText.Text = $"{PanelOpacitySlider.Value:0} %";
        UpdateImageLabel();
        // Only from here on do slider and font events act. Before this point they would preview a
        // half-initialised state.
        ready = true;
    }

    /// <summary>
    /// accepted tells OnClosed whether to keep the previews. updatingText is raised while code
    /// writes text boxes. ready gates event handlers during construction.
    /// </summary>
    bool accepted, updatingText, ready;
    string imagePath;
    readonly Dictionary<string, string> catColors;
    readonly List<string> customCats;
    /// <summary>
    /// Colour fields hold either "" for automatic/default or a #RRGGBB string. The initialiser on
    /// catHeadColor is overwritten in the constructor.
    /// </summary>
    string textColor, bgColor, panelColor, buttonBack, catHeadColor = "";
    /// <summary>
    /// Created in BuildButtonRow. Until then it is null, and RefreshButtonRow checks for that.
    /// </summary>
    TextBox buttonHex = null!;
    readonly string[] roleColors;
    /// <summary>
    /// One swatch row and one hex box per role index 0 to 3, filled by BuildRoleRows.
    /// RefreshRoleControls tests roleHex[0] to see whether they exist yet.
    /// </summary>
    readonly WrapPanel[] roleSwatches = new WrapPanel[4];
    readonly TextBox[] roleHex = new TextBox[4];
    readonly WrapPanel buttonSwatches = new();
    TextBox catHeadHex = null!;
    readonly WrapPanel catHeadSwatches = new();

    /// <summary>
    /// Palette for a single category's own colour. The empty entry removes the override so the
    /// accent brush is used.
    /// </summary>
    static readonly string[] CategoryPalette =
        { "", "#FF6B6B", "#FFA94D", "#FFD43B", "#8CE99A", "#3FD0D4", "#74C0FC", "#9775FA", "#F783AC", "#E9ECEF", "#868E96" };
    /// <summary>
    /// Button background presets. The empty entry stands for the standard button colour.
    /// </summary>
    static readonly string[] ButtonPresets =
        { "", "#3B6EA8", "#2E7D5B", "#7A3FA0", "#B3472F", "#C9A227", "#555555", "#E8E8E8" };
    static readonly string[] HeadPresets =
        { "", "#FF6B6B", "#FFA94D", "#FFD43B", "#8CE99A", "#3FD0D4", "#74C0FC", "#9775FA", "#F783AC", "#FFFFFF", "#000000" };

    /// <summary>
    /// Reads the checkbox from each category row. The current on-screen order is the authoritative
    /// category order, and each checkbox's Tag holds the untranslated category key.
    /// </summary>
    IEnumerable<CheckBox> CategoryChecks() =>
        CategoryPanel.Children.OfType<DockPanel>().Select(d => d.Children.OfType<CheckBox>().First());

    /// <summary>
    /// Swaps the category with its neighbour (delta -1 moves it up, +1 down) and rebuilds the list.
    /// Example: [A, B, C] with MoveCategory("C", -1) gives i=2, j=1 and [A, C, B].
    /// </summary>
    void MoveCategory(string name, int delta)
    {
        var order = CategoryChecks().Select(c => (string)c.Tag).ToList();
        var i = order.IndexOf(name);
        var j = i + delta;
        // Moving the first row up (j=-1) or the last row down (j=Count) does nothing, as does an
        // unknown name.
        if (i < 0 || j < 0 || j >= order.Count) return;
        (order[i], order[j]) = (order[j], order[i]);
        BuildCategoryRows(order);
    }

    /// <summary>
    /// Full default order: built-in keys, then custom categories in the order they were added, with
    /// "Ohne Rubrik" always last.
    /// </summary>
    IEnumerable<string> AllCategoriesNow() =>
        Rubriken.BuiltIn.Concat(customCats).Append("Ohne Rubrik");

    /// <summary>
    /// Restores the default order only. Visibility checkboxes keep their current states because
    /// BuildCategoryRows reads them before clearing.
    /// </summary>
    void ResetCategoryOrder_Click(object sender, RoutedEventArgs e) =>
        BuildCategoryRows(AllCategoriesNow());

    void AddCategory_Click(object sender, RoutedEventArgs e)
    {
        // The name is validated in this order: empty, length, duplicate, then the 30-category
        // limit. Each refusal shows a message and returns.
        var name = NewCategoryBox.Text.Trim();
        if (name.Length == 0) { MessageBox.Show(Loc.T("Bitte einen Namen für die neue Rubrik eingeben."), Loc.T("Einstellungen"), MessageBoxButton.OK, MessageBoxImage.Information); return; }
        // Names are cut to 30 characters and trimmed again, so a cut that ends in a space leaves
        // no trailing blank.
        if (name.Length > 30) name = name[..30].Trim();
        // Duplicates are checked case-insensitively against both the raw key and its translated
        // text, so a custom name cannot collide with a built-in category shown in the current
        // language.
        if (AllCategoriesNow().Any(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals(Loc.T(c), name, StringComparison.OrdinalIgnoreCase)))
        { MessageBox.Show(Loc.T("Diese Rubrik gibt es schon."), Loc.T("Einstellungen"), MessageBoxButton.OK, MessageBoxImage.Information); return; }
        // The count limit is checked after the duplicate check, so a duplicate name reports the
        // duplicate even when the limit is reached.
        if (customCats.Count >= 30) { MessageBox.Show(Loc.T("Mehr als 30 eigene Rubriken sind nicht möglich."), Loc.T("Einstellungen"), MessageBoxButton.OK, MessageBoxImage.Information); return; }
        customCats.Add(name);
        var order = CategoryChecks().Select(c => (string)c.Tag).ToList();
        var pos = order.IndexOf("Ohne Rubrik");
        // Inserts the new category just before "Ohne Rubrik" so that entry stays at the end. It is
        // appended if "Ohne Rubrik" is absent from the rows.
        if (pos >= 0) order.Insert(pos, name); else order.Add(name);
        // Passing the name as forceChecked makes the new category visible at once, whatever the
        // checkbox states.
        BuildCategoryRows(order, name);
        NewCategoryBox.Clear();
    }

    void DeleteCustomCategory(string name)
    {
        // Deletion happens only on an explicit Yes. Closing the message box counts as No.
        if (MessageBox.Show(Loc.F("Rubrik „{0}“ löschen?\n\nDie Einträge darin bleiben erhalten und stehen danach unter „Ohne Rubrik“.", name),
                Loc.T("Einstellungen"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        customCats.Remove(name);
        // Rebuilds from the current order minus the deleted key, keeping the other rows' positions
        // and check states.
        BuildCategoryRows(CategoryChecks().Select(c => (string)c.Tag).Where(c => c != name).ToList());
    }

    /// <summary>Farbfeld je Rubrik: Klick öffnet kleine Palette zum wählen.</summary>
    Button MakeCategoryColorButton(string name)
    {
        // Small preview square inside the button. Its fill reflects catColors for this category.
        var swatch = new Border { Width = 16, Height = 16, CornerRadius = new CornerRadius(4),
                                  BorderThickness = new Thickness(1), BorderBrush = media.Brushes.Gray };
        // Local function, re-run after each palette pick. A missing or unparsable entry falls back
        // to a live reference to the AccentBrush resource, so it follows theme changes.
        void Paint()
        {
            if (catColors.TryGetValue(name, out var hex) && App.TryParseColor(hex, out var fill))
                swatch.Background = new media.SolidColorBrush(fill);
            else
                swatch.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        }
        Paint();
        var swatchBtn = new Button { Content = swatch, Width = 34, Height = 28, Margin = new Thickness(4, 0, 0, 0),
                                     ToolTip = Loc.T("Rubrikfarbe wählen") };
        // A new popup and palette are built on every click. StaysOpen false lets a click outside
        // close it without a choice.
        swatchBtn.Click += (_, _) =>
        {
            var pop = new System.Windows.Controls.Primitives.Popup { PlacementTarget = swatchBtn,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom, StaysOpen = false };
            var panel = new WrapPanel { Width = 196 };
            foreach (var hex in CategoryPalette)
            {
                var sw = new Border { Width = 26, Height = 26, Margin = new Thickness(3),
                                      CornerRadius = new CornerRadius(5), BorderThickness = new Thickness(1),
                                      BorderBrush = media.Brushes.Gray, Cursor = System.Windows.Input.Cursors.Hand };
                // The empty palette entry shows the accent colour with an "A" marker instead of a
                // parsed colour.
                if (hex.Length == 0)
                {
                    sw.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
                    sw.ToolTip = Loc.T("Standardfarbe");
                    sw.Child = new TextBlock { Text = "A", FontWeight = FontWeights.Bold, Foreground = media.Brushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                }
                else { App.TryParseColor(hex, out var fill); sw.Background = new media.SolidColorBrush(fill); sw.ToolTip = hex; }
                var chosen = hex;
                sw.MouseLeftButtonDown += (_, _) =>
                {
                    // Choosing "" deletes the override rather than storing an empty string, so
                    // catColors holds only real colours.
                    if (chosen.Length == 0) catColors.Remove(name); else catColors[name] = chosen;
                    Paint();
                    pop.IsOpen = false;
                };
                panel.Children.Add(sw);
            }
            // The popup's frame takes its background from the DialogBrush resource.
            pop.Child = new Border { Padding = new Thickness(6), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8), Child = panel };
            ((Border)pop.Child).SetResourceReference(Border.BackgroundProperty, "DialogBrush");
            ((Border)pop.Child).BorderBrush = media.Brushes.Gray;
            pop.IsOpen = true;
        };
        return swatchBtn;
    }

    /// <summary>Rubrikenliste aufbauen; Reihenfolge mit ▲▼, Häkchen für die Sichtbarkeit.
    /// forceChecked wird in jedem Fall angehakt (neu hinzugefügte Rubrik).</summary>
    void BuildCategoryRows(IEnumerable<string> order, string? forceChecked = null)
    {
        // Visibility comes from settings only on the very first build. Later rebuilds carry over
        // the user's unsaved checkbox changes by category key.
        var visibleSet = CategoryPanel.Children.Count == 0
            ? new HashSet<string>(settings.VisibleCategories)
            : new HashSet<string>(CategoryChecks().Where(c => c.IsChecked == true).Select(c => (string)c.Tag!));
        // Adding to the set means a new category is checked even if it was never in the visible
        // list.
        if (forceChecked != null) visibleSet.Add(forceChecked);
        CategoryPanel.Children.Clear();

        foreach (var cat in order)
        {
            // Content shows the translated name, while Tag keeps the key that MoveCategory,
            // Ok_Click and the visibility set use.
            var cb = new CheckBox { Content = Loc.T(cat), Tag = cat,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    IsChecked = visibleSet.Contains(cat) };
            cb.SetResourceReference(Control.ForegroundProperty, "TextBrush");
            var down = new Button { Content = "▼", Width = 30, Padding = new Thickness(0, 2, 0, 2), Margin = new Thickness(2, 1, 0, 1),
                                    ToolTip = Loc.T("Nach unten") };
            var up = new Button { Content = "▲", Width = 30, Padding = new Thickness(0, 2, 0, 2), Margin = new Thickness(2, 1, 0, 1),
                                  ToolTip = Loc.T("Nach oben") };
            up.Click += (_, _) => MoveCategory(cat, -1);
            down.Click += (_, _) => MoveCategory(cat, 1);
            var row = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
            // In a DockPanel, right-docked children stack inward in the order they are added: down
            // ends up at the far right, then up, the colour button and, for custom categories, the
            // delete button.
            DockPanel.SetDock(down, Dock.Right);
            DockPanel.SetDock(up, Dock.Right);
            row.Children.Add(down); row.Children.Add(up);
            var colorBtn = MakeCategoryColorButton(cat);
            DockPanel.SetDock(colorBtn, Dock.Right);
            row.Children.Add(colorBtn);
            // Only user-created categories get a delete button. Built-in ones and "Ohne Rubrik"
            // cannot be removed here.
            if (customCats.Contains(cat))
            {
                var del = new Button { Content = "✕", Width = 30, Padding = new Thickness(0, 2, 0, 2),
                                       Margin = new Thickness(2, 1, 8, 1), ToolTip = Loc.T("Eigene Rubrik löschen") };
                del.Click += (_, _) => DeleteCustomCategory(cat);
                DockPanel.SetDock(del, Dock.Right);
                row.Children.Add(del);
            }
            // The checkbox is added last so it fills the remaining width left of the buttons.
            row.Children.Add(cb);
            CategoryPanel.Children.Add(row);
        }
    }

    /// <summary>
    /// Builds the background or panel preset row. Tag stores the hex string so MarkSelected can
    /// find the chosen swatch.
    /// </summary>
    void BuildSwatches(WrapPanel host, string[] colors, bool isBackground)
    {
        foreach (var hex in colors)
        {
            App.TryParseColor(hex, out var fill);
            var sw = new Border
            {
                Width = 30, Height = 30,
                Margin = new Thickness(0, 0, 8, 4),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(2),
                Background = new media.SolidColorBrush(fill),
                Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = hex,
                Tag = hex
            };
            // isBackground picks which field SetColor changes. The same method builds both rows.
            sw.MouseLeftButtonDown += (_, _) => SetColor(isBackground, hex);
            host.Children.Add(sw);
        }
    }

    /// <summary>Farbstreifen für die Schriftfarbe; A = automatisch.</summary>
    void BuildTextSwatches()
    {
        foreach (var hex in TextPresets)
        {
            var sw = new Border
            {
                Width = 30, Height = 30,
                Margin = new Thickness(0, 0, 8, 4),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = hex
            };
            // The "A" swatch has no parsable colour, so it gets a fixed dark fill and a letter
            // instead. Choosing it sets textColor to "".
            if (hex.Length == 0)
            {
                sw.Background = new media.SolidColorBrush(media.Color.FromRgb(0x2A, 0x2A, 0x2A));
                sw.ToolTip = Loc.T("Automatisch");
                sw.Child = new TextBlock { Text = "A", FontWeight = FontWeights.Bold,
                    Foreground = media.Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center };
            }
            else
            {
                App.TryParseColor(hex, out var fill);
                sw.Background = new media.SolidColorBrush(fill);
                sw.ToolTip = hex;
            }
            sw.MouseLeftButtonDown += (_, _) => SetTextColor(hex);
            TextSwatches.Children.Add(sw);
        }
    }

    /// <summary>Pro Blattteil ein eigener Farbstreifen plus Hexfeld; leer = Standardfarbe.</summary>
    void BuildRoleRows()
    {
        // Label order must match roleColors indexes and the
        // TitleColor/LabelColor/InfoColor/ButtonColor assignments in Ok_Click.
        string[] labels = { "Titel und Namen", "Beschriftungen", "Infotexte (Link-Info, Beschreibung)", "Button-Beschriftung" };
        var head = new TextBlock { Text = Loc.T("Einzelne Schriftfarben"), FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 14, 0, 2) };
        head.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        RoleHost.Children.Add(head);
        for (int i = 0; i < 4; i++)
        {
            // Copy of the loop counter so each handler keeps its own role index; a captured
            // for-loop variable would be 4 in every handler.
            int index = i;
            var label = new TextBlock { Text = Loc.T(labels[i]), Margin = new Thickness(0, 8, 0, 4) };
            label.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            RoleHost.Children.Add(label);
            // MaxLength 7 fits "#" plus six hex digits.
            var hexBox = new TextBox { Width = 82, Height = 28, MaxLength = 7,
                VerticalContentAlignment = VerticalAlignment.Center, ToolTip = Loc.T("Leer = wie die Schriftfarbe oben") };
            // Typing updates the role colour only when the text is empty, a bare "#", or parses as
            // a colour. Partial input such as "#3B6" is ignored, so the last valid value stays in
            // use while typing.
            hexBox.TextChanged += (_, _) =>
            {
                if (updatingText) return;
                var t = hexBox.Text.Trim();
                // A parsed colour is stored as upper-case #RRGGBB through X2 formatting; the box
                // text itself is not rewritten.
                if (t.Length == 0 || t == "#") roleColors[index] = "";
                else if (App.TryParseColor(t, out var c)) roleColors[index] = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
                else return;
                // Only this role's swatch row is re-highlighted; the text box is left alone to
                // avoid disturbing the caret.
                MarkSelected(roleSwatches[index], roleColors[index]);
                PreviewTheme();
            };
            var row = new WrapPanel();
            foreach (var hex in TextPresets)
            {
                var sw = new Border { Width = 26, Height = 26, Margin = new Thickness(0, 0, 6, 4),
                    CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(2),
                    Cursor = System.Windows.Input.Cursors.Hand, Tag = hex };
                if (hex.Length == 0)
                {
                    sw.Background = new media.SolidColorBrush(media.Color.FromRgb(0x2A, 0x2A, 0x2A));
                    sw.ToolTip = Loc.T("Automatisch");
                    sw.Child = new TextBlock { Text = "A", FontWeight = FontWeights.Bold,
                        Foreground = media.Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center };
                }
                else { App.TryParseColor(hex, out var fill); sw.Background = new media.SolidColorBrush(fill); sw.ToolTip = hex; }
                var chosen = hex;
                // A swatch click goes through RefreshRoleControls, which writes the hex box under
                // updatingText, so the box's own TextChanged handler does not run again.
                sw.MouseLeftButtonDown += (_, _) =>
                {
                    roleColors[index] = chosen;
                    RefreshRoleControls();
                    PreviewTheme();
                };
                row.Children.Add(sw);
            }
            var block = new DockPanel();
            DockPanel.SetDock(hexBox, Dock.Right);
            block.Children.Add(hexBox);
            block.Children.Add(row);
            RoleHost.Children.Add(block);
            // Stored for RefreshRoleControls and MarkSelected, which address rows by role index.
            roleSwatches[i] = row;
            roleHex[i] = hexBox;
        }
        // Fills the new hex boxes and highlights the current swatches once all four rows exist.
        RefreshRoleControls();
    }

    void BuildButtonRow()
    {
        var label = new TextBlock { Text = Loc.T("Button-Farbe (A = Standard)"), Margin = new Thickness(0, 14, 0, 4) };
        label.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        RoleHost.Children.Add(label);
        buttonHex = new TextBox { Width = 82, Height = 28, MaxLength = 7,
            VerticalContentAlignment = VerticalAlignment.Center, ToolTip = Loc.T("Leer = wie die Schriftfarbe oben") };
        // Replaces the tooltip set just above.
        buttonHex.ToolTip = Loc.T("Hex-Wert wie #3B6EA8 eintippen. Leer = Standard");
        // Same rules as the role boxes: empty or "#" means standard, a valid colour is normalised,
        // anything else is ignored.
        buttonHex.TextChanged += (_, _) =>
        {
            if (updatingText) return;
            var t = buttonHex.Text.Trim();
            if (t.Length == 0 || t == "#") buttonBack = "";
            else if (App.TryParseColor(t, out var c)) buttonBack = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            else return;
            MarkSelected(buttonSwatches, buttonBack);
            PreviewTheme();
        };
        foreach (var hex in ButtonPresets)
        {
            var sw = new Border { Width = 26, Height = 26, Margin = new Thickness(0, 0, 6, 4),
                CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand, Tag = hex };
            if (hex.Length == 0)
            {
                sw.Background = new media.SolidColorBrush(media.Color.FromRgb(0x29, 0x29, 0x29));
                sw.ToolTip = Loc.T("Automatisch");
                sw.Child = new TextBlock { Text = "A", FontWeight = FontWeights.Bold,
                    Foreground = media.Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center };
            }
            else { App.TryParseColor(hex, out var fill); sw.Background = new media.SolidColorBrush(fill); sw.ToolTip = hex; }
            var chosen = hex;
            // The swatch click refreshes the hex box and highlight, then previews the theme with
            // the new button background.
            sw.MouseLeftButtonDown += (_, _) => { buttonBack = chosen; RefreshButtonRow(); PreviewTheme(); };
            buttonSwatches.Children.Add(sw);
        }
        var block = new DockPanel();
        DockPanel.SetDock(buttonHex, Dock.Right);
        block.Children.Add(buttonHex);
        block.Children.Add(buttonSwatches);
        RoleHost.Children.Add(block);
    }

    void BuildCategoryHeadRow()
    {
        var label = new TextBlock { Text = Loc.T("Rubrik-Überschriften (A = Standard)"), Margin = new Thickness(0, 14, 0, 4) };
        label.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        RoleHost.Children.Add(label);
        catHeadHex = new TextBox { Width = 82, Height = 28, MaxLength = 7,
            VerticalContentAlignment = VerticalAlignment.Center, ToolTip = Loc.T("Leer = wie die Schriftfarbe oben") };
        catHeadHex.ToolTip = Loc.T("Hex-Wert wie #3B6EA8 eintippen. Leer = Standard");
        // Same parsing rules as the other hex boxes. This handler does not call PreviewTheme, and
        // catHeadColor is not among the values PreviewTheme passes on; it is stored only by
        // Ok_Click.
        catHeadHex.TextChanged += (_, _) =>
        {
            if (updatingText) return;
            var t = catHeadHex.Text.Trim();
            if (t.Length == 0 || t == "#") catHeadColor = "";
            else if (App.TryParseColor(t, out var c)) catHeadColor = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            else return;
            MarkSelected(catHeadSwatches, catHeadColor);
        };
        foreach (var hex in HeadPresets)
        {
            var sw = new Border { Width = 26, Height = 26, Margin = new Thickness(0, 0, 6, 4),
                CornerRadius = new CornerRadius(6), BorderThickness = new Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand, Tag = hex };
            if (hex.Length == 0)
            {
                sw.Background = new media.SolidColorBrush(media.Color.FromRgb(0x29, 0x29, 0x29));
                sw.ToolTip = Loc.T("Standardfarbe");
                sw.Child = new TextBlock { Text = "A", FontWeight = FontWeights.Bold,
                    Foreground = media.Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center };
            }
            else { App.TryParseColor(hex, out var fill); sw.Background = new media.SolidColorBrush(fill); sw.ToolTip = hex; }
            var chosen = hex;
            // Like the typed path, a swatch click here updates only the controls, with no theme
            // preview.
            sw.MouseLeftButtonDown += (_, _) => { catHeadColor = chosen; RefreshCategoryHeadRow(); };
            catHeadSwatches.Children.Add(sw);
        }
        var block = new DockPanel();
        DockPanel.SetDock(catHeadHex, Dock.Right);
        block.Children.Add(catHeadHex);
        block.Children.Add(catHeadSwatches);
        RoleHost.Children.Add(block);
        var hint = new TextBlock { Text = Loc.T("Einzelne Rubriken können oben in der Rubrikliste über das Farbfeld eine eigene Farbe bekommen."),
            TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(0, 2, 0, 0) };
        hint.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        RoleHost.Children.Add(hint);
        // Shows the starting value now that the box and swatches exist.
        RefreshCategoryHeadRow();
    }

    void RefreshCategoryHeadRow()
    {
        // Guards against running before BuildCategoryHeadRow has created the box.
        if (catHeadHex == null) return;
        // The flag is held only around the text write, so the box's TextChanged handler returns
        // early instead of parsing the value again.
        updatingText = true;
        catHeadHex.Text = catHeadColor;
        updatingText = false;
        MarkSelected(catHeadSwatches, catHeadColor);
    }

    void RefreshButtonRow()
    {
        // Returns while buttonHex is still null, which happens if RefreshColorControls runs before
        // BuildButtonRow.
        if (buttonHex == null) return;
        updatingText = true;
        buttonHex.Text = buttonBack;
        updatingText = false;
        MarkSelected(buttonSwatches, buttonBack);
    }

    void RefreshRoleControls()
    {
        // Role controls are created together, so checking the first box is enough to know whether
        // the rows exist.
        if (roleHex[0] == null) return;
        // The flag stays up for the whole loop because every box write raises TextChanged.
        updatingText = true;
        for (int i = 0; i < 4; i++)
        {
            roleHex[i].Text = roleColors[i];
            MarkSelected(roleSwatches[i], roleColors[i]);
        }
        updatingText = false;
    }

    /// <summary>
    /// A swatch click on the main text colour. It rewrites all colour controls so the hex box,
    /// highlight and contrast warning agree.
    /// </summary>
    void SetTextColor(string hex)
    {
        textColor = hex;
        RefreshColorControls();
        PreviewTheme();
    }

    /// <summary>
    /// Handler for the main text hex box. It follows the role boxes' parsing rules and also
    /// refreshes the contrast warning.
    /// </summary>
    void TextHex_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (updatingText) return;
        var t = TextHex.Text.Trim();
        // Empty or "#" returns to automatic text colour. Unparsable partial input leaves textColor
        // unchanged.
        if (t.Length == 0 || t == "#") textColor = "";
        else if (App.TryParseColor(t, out var c)) textColor = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        else return;
        MarkSelected(TextSwatches, textColor);
        UpdateContrastWarning();
        PreviewTheme();
    }

    /// <summary>Warnanzeige bei zu schwacher Lesbarkeit zur Blattfarbe.</summary>
    void UpdateContrastWarning()
    {
        bool warn = false;
        // Warns only for an explicit text colour that parses, compared against the current panel
        // colour. Automatic ("") never warns.
        if (textColor.Length > 0 && App.TryParseColor(textColor, out var text) &&
            App.TryParseColor(panelColor, out var panel))
            warn = App.ContrastRatio(text, panel) < 3.0;
        ContrastWarning.Visibility = warn ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A preset swatch for background or panel. Unlike typing, this also rewrites both hex boxes
    /// through RefreshColorControls.
    /// </summary>
    void SetColor(bool isBackground, string hex)
    {
        if (isBackground) bgColor = hex; else panelColor = hex;
        RefreshColorControls();
        PreviewTheme();
    }

    /// <summary>Textfelder und Auswahlstreifen an die Farben anpassen.</summary>
    void RefreshColorControls()
    {
        // All three text-box writes are wrapped in the flag, so their TextChanged handlers do not
        // re-parse and re-preview.
        updatingText = true;
        BgHex.Text = bgColor;
        PanelHex.Text = panelColor;
        TextHex.Text = textColor;
        updatingText = false;
        MarkSelected(BgSwatches, bgColor);
        MarkSelected(PanelSwatches, panelColor);
        MarkSelected(TextSwatches, textColor);
        UpdateContrastWarning();
        // The role and button rows are refreshed here too, because this method is the single
        // resync point after a preset pick or a reset.
        RefreshRoleControls();
        RefreshButtonRow();
    }

    /// <summary>
    /// Gives the matching swatch the accent border and every other swatch a grey border. Matching
    /// ignores case, and "" matches only the "A" swatch.
    /// </summary>
    void MarkSelected(WrapPanel host, string hex)
    {
        // The accent brush is looked up on each call, so a theme change between calls is picked
        // up.
        var accent = (media.Brush)FindResource("AccentBrush");
        var plain = new media.SolidColorBrush(media.Color.FromRgb(0x55, 0x55, 0x55));
        foreach (var child in host.Children.OfType<Border>())
        {
            bool selected = string.Equals((string?)child.Tag, hex, StringComparison.OrdinalIgnoreCase);
            child.BorderBrush = selected ? accent : plain;
        }
    }

    void BgHex_TextChanged(object sender, TextChangedEventArgs e) => HexTyped(BgHex, true);
    void PanelHex_TextChanged(object sender, TextChangedEventArgs e) => HexTyped(PanelHex, false);

    /// <summary>
    /// Shared handler for the background and panel hex boxes. Unlike the other boxes, empty or
    /// partial text changes nothing, because both colours must be a valid colour.
    /// </summary>
    void HexTyped(TextBox box, bool isBackground)
    {
        // Returns during programmatic writes and for any text that does not parse.
        if (updatingText || !App.TryParseColor(box.Text, out var c)) return;
        // A parsed value is stored as upper-case #RRGGBB. Both rows are re-highlighted because
        // either field may have changed.
        var hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        if (isBackground) bgColor = hex; else panelColor = hex;
        MarkSelected(BgSwatches, bgColor);
        MarkSelected(PanelSwatches, panelColor);
        UpdateContrastWarning();
        PreviewTheme();
    }

    /// <summary>
    /// Pushes the current working values into the application-wide theme so the rest of the program
    /// shows them before OK.
    /// </summary>
    void PreviewTheme()
    {
        // Slider values are percentages, so 25 becomes 0.25. The background image is previewed
        // only when the owner is a MainWindow.
        App.ApplyTheme(bgColor, panelColor, PanelOpacitySlider.Value / 100.0, textColor, roleColors, buttonBack);
        (Owner as MainWindow)?.ApplyBackgroundImage(imagePath, ImageOpacitySlider.Value / 100.0);
    }

    /// <summary>
    /// Shows only the file name, or a placeholder when the path is empty or whitespace.
    /// </summary>
    void UpdateImageLabel() =>
        ImagePathText.Text = string.IsNullOrWhiteSpace(imagePath) ? Loc.T("(kein Bild)") : System.IO.Path.GetFileName(imagePath);

    /// <summary>Schrift sofort anwenden (wie bei den anderen Optionen).</summary>
    void FontBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skipped during construction. A selected index of -1 (no selection) is ignored rather
        // than indexing FontKeys.
        if (ready && FontBox.SelectedIndex >= 0)
            App.ApplyFont(App.FontKeys[FontBox.SelectedIndex]);
    }

    void PickImage_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = Loc.T("Hintergrundbild auswählen"),
            Filter = "Bilder|*.jpg;*.jpeg;*.png;*.bmp;*.webp|Alle Dateien|*.*"
        };
        // A cancelled dialog returns without touching imagePath.
        if (dialog.ShowDialog(this) != true) return;
        imagePath = dialog.FileName;
        UpdateImageLabel();
        PreviewTheme();
    }

    void RemoveImage_Click(object sender, RoutedEventArgs e)
    {
        // An empty path means no image; the label then shows the placeholder.
        imagePath = "";
        UpdateImageLabel();
        PreviewTheme();
    }

    void ImageOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Ignored while the constructor sets initial slider values.
        if (!ready) return;
        ImageOpacityText.Text = $"{ImageOpacitySlider.Value:0} %";
        PreviewTheme();
    }

    void PanelOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Same gate. Panel opacity reaches the theme through PreviewTheme.
        if (!ready) return;
        PanelOpacityText.Text = $"{PanelOpacitySlider.Value:0} %";
        PreviewTheme();
    }

    void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!ready) return;
        OpacityText.Text = $"{OpacitySlider.Value:0} %";
        // Window opacity is applied straight to the owner and does not go through PreviewTheme.
        if (Owner != null) Owner.Opacity = OpacitySlider.Value / 100.0;
    }

    /// <summary>
    /// Resets the colour and image choices to fixed defaults. Category colours, order, visibility
    /// and the font are not touched.
    /// </summary>
    void ResetColors_Click(object sender, RoutedEventArgs e)
    {
        bgColor = "#1F1230";
        panelColor = "#191919";
        textColor = "";                 // automatisch: lesbar auf der dunklen Standardfläche
        buttonBack = "";
        catHeadColor = "";
        // Called separately because RefreshColorControls does not cover the category heading row.
        RefreshCategoryHeadRow();
        roleColors[0] = "#7CC4FF"; roleColors[1] = "#8CF0B4";
        roleColors[2] = ""; roleColors[3] = "";
        // With ready true, each slider assignment fires its ValueChanged handler, which updates
        // the percent label and previews right away.
        OpacitySlider.Value = 100;
        imagePath = App.DefaultBackgroundImage;
        UpdateImageLabel();
        ImageOpacitySlider.Value = 100;
        PanelOpacitySlider.Value = 25;
        // Resyncs the hex boxes, highlights and contrast warning with the new values before the
        // final preview.
        RefreshColorControls();
        PreviewTheme();
    }

    /// <summary>
    /// Runs on every close path. Without accepted, it reapplies the stored font, theme, background
    /// image and window opacity, undoing all previews.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // After OK the previews already match the saved settings, so nothing is restored.
        if (accepted) return;
        App.ApplyFont(settings.AppFont);
        App.ApplyTheme(settings.BackgroundColor, settings.PanelColor, settings.PanelOpacity,
            settings.TextColor, settings.RoleColors, settings.ButtonBackColor);
        (Owner as MainWindow)?.ApplyBackgroundImage(settings.BackgroundImage, settings.BackgroundImageOpacity);
        if (Owner != null) Owner.Opacity = settings.WindowOpacity;
    }

    void Ok_Click(object sender, RoutedEventArgs e)
    {
        settings.FullView = FullViewCheck.IsChecked == true;
        settings.ShowFps = FpsCheck.IsChecked == true;
        settings.Language = LangBox.SelectedIndex == 1 ? "en" : "de";
        // Math.Max turns an empty selection (-1) into the first font key instead of an
        // out-of-range index.
        settings.AppFont = App.FontKeys[Math.Max(0, FontBox.SelectedIndex)];
        // Selection index maps to a fixed tile size. Any index other than 0 or 2, including -1,
        // saves 170.
        settings.TileSize = TileSizeBox.SelectedIndex switch { 0 => 130, 2 => 230, _ => 170 };
        settings.ImageFit = ImageFitBox.SelectedIndex == 1 ? "Fit" : "Auto";
        settings.BackgroundColor = bgColor;
        settings.PanelColor = panelColor;
        settings.TextColor = textColor;
        settings.ButtonBackColor = buttonBack;
        settings.CategoryHeadColor = catHeadColor;
        settings.TitleColor = roleColors[0];
        settings.LabelColor = roleColors[1];
        settings.InfoColor = roleColors[2];
        settings.ButtonColor = roleColors[3];
        settings.WindowOpacity = OpacitySlider.Value / 100.0;
        settings.BackgroundImage = imagePath;
        settings.BackgroundImageOpacity = ImageOpacitySlider.Value / 100.0;
        settings.PanelOpacity = PanelOpacitySlider.Value / 100.0;
        settings.CustomCategories = new List<string>(customCats);
        // Rubriken.Custom gets the same list instance now held by settings, not a separate copy.
        Rubriken.Custom = settings.CustomCategories;
        settings.CategoryColors = new Dictionary<string, string>(catColors);
        // Order and visibility are read from the on-screen rows, so they include any moves,
        // additions and deletions made in this dialog.
        settings.CategoryOrder = CategoryChecks().Select(c => (string)c.Tag!).ToList();
        settings.VisibleCategories = CategoryChecks().Where(c => c.IsChecked == true)
                                                     .Select(c => (string)c.Tag!).ToList();
        // accepted must be set before DialogResult, because setting DialogResult closes the window
        // and OnClosed checks the flag.
        accepted = true;
        DialogResult = true;
    }
}
