/*
 * Main window of a link and video-file manager. It keeps every entry in the Games list, saves that
 * list and the settings as JSON in the data directory, and shows the entries either in a left-hand
 * list with a detail panel or as a tile overview grouped by category. Handlers change Selected or
 * an item and then usually call SaveGames, which rewrites the whole list, followed by RefreshList,
 * which rebuilds the visible list. Tile clicks also set GameList.SelectedItem, so every selection
 * passes through GameList_SelectionChanged. The Selected, notesOwner, loadingSort and
 * loadingCategory fields are shared state that ties the handlers together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GameExplorerLite
{
    public partial class MainWindow : Window
    {
        private static readonly string DataDir = App.DataDir;
        /// <summary>
        /// Order must match the items of SortBox, because SortBox.SelectedIndex is used directly as
        /// an index into this array and back.
        /// </summary>
        private static readonly string[] SortKeys = { "Added", "Name", "Recent", "Count", "Rating" };
        private readonly string DataFile = Path.Combine(DataDir, "links.json");
        private readonly string SettingsFile = Path.Combine(DataDir, "settings.json");
        /// <summary>
        /// Open-dialog filter pairs of description and pattern; the second pair lets the user
        /// switch to all files.
        /// </summary>
        private static readonly string VideoFilter = "Video (*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.webm;*.m4v;*.mpg;*.mpeg;*.flv;*.ts)|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.webm;*.m4v;*.mpg;*.mpeg;*.flv;*.ts|*.*|*.*";

        /// <summary>
        /// Complete list that is written to links.json. VisibleGames is the filtered and sorted
        /// subset that fills GameList and the tiles.
        /// </summary>
        private List<GameItem> Games = new List<GameItem>();
        private List<GameItem> VisibleGames = new List<GameItem>();
        /// <summary>
        /// Item shown in the detail panel, or null. Many handlers return early when it is null.
        /// </summary>
        private GameItem Selected;
        private AppSettings Settings = new AppSettings();
        /// <summary>
        /// Tiles of the current overview, kept so the highlight can follow the selection without
        /// rebuilding the overview.
        /// </summary>
        private readonly List<Border> Tiles = new List<Border>();
        /// <summary>
        /// Set while CategoryBox is filled or set from code, so its SelectionChanged handler does
        /// not write a category back to the item.
        /// </summary>
        private bool loadingCategory;
        private bool favoritesOnly;
        /// <summary>
        /// Set while SortBox is changed from code, so its handler neither saves settings nor
        /// refreshes the list.
        /// </summary>
        private bool loadingSort;
        private readonly TextBlock[] ratingStars = new TextBlock[5];
        /// <summary>
        /// Item the text in NotesBox belongs to. It can differ from Selected for a moment while the
        /// selection changes.
        /// </summary>
        private GameItem notesOwner;
        private readonly System.Diagnostics.Stopwatch fpsWatch = new System.Diagnostics.Stopwatch();
        private int fpsFrames;
        private bool fpsActive;

        public MainWindow()
        {
            // The category box holds raw category keys. This code-built template shows each key
            // through CategoryNameConverter.
            InitializeComponent();
            {
                var tb = new FrameworkElementFactory(typeof(TextBlock));
                tb.SetBinding(TextBlock.TextProperty,
                    new System.Windows.Data.Binding(".") { Converter = new CategoryNameConverter() });
                CategoryBox.ItemTemplate = new DataTemplate { VisualTree = tb };
            }
            // At this point Settings still holds its defaults because LoadSettings runs later.
            // OnLanguageChanged at the end refills the box from the loaded settings.
            FillCategoryBox();
            RefreshTitle();
            // Must run before anything calls UpdateRatingDisplay, which indexes ratingStars
            // without a null check.
            BuildRatingStars();
            LoadGames();
            // Settings must be loaded before the sort box, theme, view mode and FPS counter read
            // them below.
            LoadSettings();
            SelectSortMode();
            App.ApplyTheme(Settings.BackgroundColor, Settings.PanelColor, Settings.PanelOpacity, Settings.TextColor,
                Settings.RoleColors, Settings.ButtonBackColor);
            ApplyBackgroundImage(Settings.BackgroundImage, Settings.BackgroundImageOpacity);
            App.ApplyFont(Settings.AppFont);
            Opacity = Settings.WindowOpacity;
            // RefreshList fills GameList and, in overview mode, the tiles. ApplyViewMode then
            // chooses which of the two is visible.
            RefreshList();
            ApplyViewMode();
            UpdateFpsCounter();
            OnLanguageChanged();
        }

        // ------------------------------------------------------------------
        // Framezähler
        // ------------------------------------------------------------------
        private void UpdateFpsCounter()
        {
            // fpsActive makes the subscription idempotent: repeated calls with ShowFps on add the
            // handler only once, and calls with it off remove it only once.
            if (Settings.ShowFps && !fpsActive)
            {
                fpsFrames = 0;
                fpsWatch.Restart();
                System.Windows.Media.CompositionTarget.Rendering += OnRendering;
                fpsActive = true;
            }
            else if (!Settings.ShowFps && fpsActive)
            {
                System.Windows.Media.CompositionTarget.Rendering -= OnRendering;
                fpsActive = false;
            }
            // Clears stale text so the last measured value does not stay on screen after the
            // counter is switched off.
            if (!Settings.ShowFps) FpsText.Text = "";
        }

        private void OnRendering(object sender, EventArgs e)
        {
            // Runs once per rendered frame through CompositionTarget.Rendering. Frames are counted
            // until at least a second has passed.
            fpsFrames++;
            double ms = fpsWatch.ElapsedMilliseconds;
            if (ms < 1000) return;            // alle Sekunde aktualisieren
            // Rate over the elapsed time, not a fixed second. For example, 62 frames in 1033 ms
            // gives 62 * 1000 / 1033 ≈ 60.0, shown as "60 FPS".
            FpsText.Text = $"{fpsFrames * 1000.0 / ms:0} FPS";
            fpsFrames = 0;
            fpsWatch.Restart();
        }

        // ------------------------------------------------------------------
        // Speichern und Laden
        // ------------------------------------------------------------------
        private void LoadGames()
        {
            try
            {
                // A missing file leaves the list empty. JSON that deserializes to null is also
                // replaced by an empty list.
                if (File.Exists(DataFile))
                    Games = JsonSerializer.Deserialize<List<GameItem>>(File.ReadAllText(DataFile)) ?? new List<GameItem>();
            }
            catch (Exception ex)
            {
                // Unlesbare Liste nicht still überschreiben: vor dem nächsten Speichern daneben aufheben und melden
                Games = new List<GameItem>();
                // After a failed read, Games is empty and the next SaveGames would overwrite
                // links.json, so the unreadable file is first copied to a .bak file.
                string copy = DataFile + ".bak";
                // If the copy fails, the message points to the original file instead, because that
                // file has not been touched yet.
                try { File.Copy(DataFile, copy, true); } catch { copy = DataFile; }
                MessageBox.Show(Loc.F("Die Linkliste konnte nicht gelesen werden:\n{0}\n\nDie bisherige Liste bleibt erhalten in:\n{1}", ex.Message, copy),
                    "URL & Videos Manager by Taltelio Calnovel", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void SaveGames()
        {
            // The whole list is rewritten on every save. Unlike SaveSettings, write errors are not
            // caught here, so they reach the calling handler.
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(DataFile, JsonSerializer.Serialize(Games, new JsonSerializerOptions { WriteIndented = true }));
        }

        private void LoadSettings()
        {
            try
            {
                // Any read or parse error falls back to default settings without a message.
                if (File.Exists(SettingsFile))
                    Settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile)) ?? new AppSettings();
            }
            catch { Settings = new AppSettings(); }
            // Runs for loaded and default settings alike, so the category lists always match
            // Rubriken before the UI uses them.
            MigrateCategories();
            // Version gate: older settings files get ImageFit set to "Auto" once. The raised
            // version is saved right away so later starts skip this step.
            if (Settings.SettingsVersion < 2)      // Einmalig auf "Auto" umstellen
            {
                Settings.ImageFit = "Auto";
                Settings.SettingsVersion = 2;
                SaveSettings();
            }
        }

        /// <summary>Hält die Rubrikenliste der Einstellungen mit den übersetzbaren Rubriken in Einklang.</summary>
        private void MigrateCategories()
        {
            // Hands the custom categories from the settings to Rubriken before Rubriken.All is
            // read below.
            Rubriken.Custom = Settings.CustomCategories;
            // An empty known list is seeded with Rubriken.Original. Those categories then count as
            // known and are not forced visible by the loop.
            if (Settings.KnownCategories.Count == 0)
                Settings.KnownCategories = new List<string>(Rubriken.Original);
            // Each category in Rubriken.All that is not yet known is recorded once and made
            // visible. A category the user later hides is already known and stays hidden.
            foreach (string c in Rubriken.All)
                if (!Settings.KnownCategories.Contains(c))
                {
                    Settings.KnownCategories.Add(c);
                    if (!Settings.VisibleCategories.Contains(c)) Settings.VisibleCategories.Add(c);
                }
        }

        private void SaveSettings()
        {
            // Errors while saving settings are swallowed, so a failed write leaves the file as it
            // was without a message.
            try
            {
                Directory.CreateDirectory(DataDir);
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(Settings, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch { }
        }

        // ------------------------------------------------------------------
        // Linkliste
        // ------------------------------------------------------------------
        private void RefreshList(string filter = "")
        {
            // Captured first because rebuilding GameList.Items can drop the current selection.
            var previous = Selected;
            // Name filter is a case-insensitive substring match. A blank filter matches every
            // item, and the favourites switch narrows the result further.
            IEnumerable<GameItem> query = Games.Where(g =>
                (string.IsNullOrWhiteSpace(filter) || g.Name.Contains(filter, StringComparison.OrdinalIgnoreCase))
                && (!favoritesOnly || g.IsFavorite));
            // "Added" and any unknown mode fall through to "_", which keeps the order of Games,
            // that is, the order in which entries were added.
            query = Settings.SortMode switch
            {
                "Name" => query.OrderBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase),
                "Recent" => query.OrderByDescending(g => g.LastPlayed ?? DateTime.MinValue),
                "Count" => query.OrderByDescending(g => g.PlayCount),
                "Rating" => query.OrderByDescending(g => g.Rating),
                _ => query,
            };
            // LINQ ordering is stable, so favourites move to the top while each group keeps the
            // order chosen above. For example, sorted by name [B*, A, C*] becomes [B*, C*, A].
            VisibleGames = query.OrderByDescending(g => g.IsFavorite).ToList();

            // Clearing the items can raise the selection handler with no item. The previous
            // selection is restored below only if it is still in the visible list.
            GameList.Items.Clear();
            foreach (var g in VisibleGames) GameList.Items.Add(g);
            if (previous != null && VisibleGames.Contains(previous))
                GameList.SelectedItem = previous;
            // Counts all links, not just the filtered ones shown.
            CountText.Text = Loc.F("{0} Link(s)", Games.Count);
            // The overview reads VisibleGames, so it has to be rebuilt after every list refresh
            // while it is shown.
            if (Settings.FullView)
                RefreshFullView();
            UpdateEmptyText();
        }

        /// <summary>Linke Liste ein-/ausblenden; in der Bilderübersicht ist diese Liste überflüssig.</summary>
        private void ApplyViewMode()
        {
            // In overview mode the left list is collapsed and the center panel takes column 0
            // across both columns. Otherwise it sits in column 1.
            bool full = Settings.FullView;
            LeftPanel.Visibility = full ? Visibility.Collapsed : Visibility.Visible;
            Grid.SetColumn(CenterPanel, full ? 0 : 1);
            Grid.SetColumnSpan(CenterPanel, full ? 2 : 1);
            CenterPanel.Margin = full ? new Thickness(0, 0, 12, 0) : new Thickness(12, 0, 12, 0);
            // The single preview image and the tile scroller are mutually exclusive.
            PreviewImage.Visibility = full ? Visibility.Collapsed : Visibility.Visible;
            FullScroll.Visibility = full ? Visibility.Visible : Visibility.Collapsed;
            UpdateEmptyText();
        }

        /// <summary>Hinweis in der Mitte, wenn nichts dargestellt werden kann.</summary>
        private void UpdateEmptyText()
        {
            // First matching case wins: no links at all, then an empty overview, then no selection
            // in list mode. Otherwise the hint is hidden.
            string msg = null;
            if (Games.Count == 0)
                msg = Loc.T("Noch keine Links hinzugefügt");
            else if (Settings.FullView && Tiles.Count == 0)
                msg = Loc.T("Keine Links in den gewählten Rubriken");
            else if (!Settings.FullView && Selected == null)
                msg = Loc.T("Link aus der Liste auswählen");
            EmptyText.Text = msg ?? "";
            EmptyText.Visibility = msg != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Any category not in Rubriken.Names, including an empty one, is grouped under the "Ohne
        /// Rubrik" key. CategoryBox_SelectionChanged maps that key back to an empty string.
        /// </summary>
        private static string CategoryOf(GameItem g) =>
            Rubriken.Names.Contains(g.Category) ? g.Category : "Ohne Rubrik";

        /// <summary>Bilderübersicht: alle Links als kleine Kacheln, gruppiert nach Rubrik.</summary>
        private void RefreshFullView()
        {
            // Rebuilding the children resets the scroll position, so the offset is saved here and
            // restored at the end.
            double scroll = FullScroll.VerticalOffset;
            Tiles.Clear();
            FullPanel.Children.Clear();

            // Favourites get their own section first and still appear again in their category
            // section below.
            var favs = VisibleGames.Where(g => g.IsFavorite).ToList();
            if (favs.Count > 0) AddSection(Loc.T("★ Favoriten"), favs);
            foreach (string cat in Settings.OrderedCategories())
            {
                // Hidden categories are skipped. Their items then show up only in the favourites
                // section, if they are favourites.
                if (!Settings.VisibleCategories.Contains(cat)) continue;
                var list = VisibleGames.Where(g => CategoryOf(g) == cat).ToList();
                if (list.Count > 0) AddSection(Loc.T(cat), list, cat);
            }
            UpdateTileHighlight();
            UpdateEmptyText();
            // Restored at Loaded priority so the new tiles have been laid out before the offset is
            // applied.
            Dispatcher.BeginInvoke(new Action(() => FullScroll.ScrollToVerticalOffset(scroll)),
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void AddSection(string title, List<GameItem> list, string catKey = null)
        {
            // Title colour precedence: accent brush, then the global heading colour, then a
            // per-category colour. The favourites section has no catKey, so only the first two
            // apply to it.
            Brush titleBrush = (Brush)FindResource("AccentBrush");
            if (!string.IsNullOrEmpty(Settings.CategoryHeadColor)
                && App.TryParseColor(Settings.CategoryHeadColor, out var hc))
                titleBrush = new SolidColorBrush(hc);
            if (catKey != null && Settings.CategoryColors != null
                && Settings.CategoryColors.TryGetValue(catKey, out string catColor)
                && App.TryParseColor(catColor, out var cc))
                titleBrush = new SolidColorBrush(cc);
            // Heading shows the section title and its item count, for example "Spiele  (12)".
            FullPanel.Children.Add(new TextBlock
            {
                Text = $"{title}  ({list.Count})",
                FontSize = 17,
                FontWeight = FontWeights.SemiBold,
                Foreground = titleBrush,
                Margin = new Thickness(8, 12, 8, 4)
            });
            var panel = new WrapPanel();
            foreach (var g in list)
            {
                var tile = CreateTile(g);
                Tiles.Add(tile);
                panel.Children.Add(tile);
            }
            FullPanel.Children.Add(panel);
        }

        private Border CreateTile(GameItem game)
        {
            // Tiles are square in their image area: the width is TileSize and the cover and
            // placeholder heights equal the same size.
            int size = Settings.TileSize;
            // Only "Fit" shows the whole image at its natural aspect ratio. "Auto" and any other
            // value take the framed branch below.
            bool fit = Settings.ImageFit == "Fit";            // Einpassen = ganzes Bild sichtbar
            double height = size;
            // Decoded at twice the tile width to keep memory low but the image sharp. For example,
            // a 160 px tile decodes a 320 px wide bitmap.
            BitmapImage img = LoadBitmap(game.Image, size * 2);
            FrameworkElement visual;
            if (img != null && fit)
            {
                // No fixed height here, so the tile height follows the image's aspect ratio.
                visual = new Image { Source = img, Stretch = Stretch.Uniform };
            }
            else if (img != null)
            {
                // Bild mit Rand auf dem Kachelhintergrund, abgeschnitten dank ClipToBounds
                var cover = new Grid { Height = height, ClipToBounds = true };
                cover.SetResourceReference(Panel.BackgroundProperty, "TileImageBrush");
                cover.Children.Add(new Image
                {
                    Source = img,
                    Stretch = Stretch.Uniform,
                    Margin = new Thickness(Math.Round(size * 0.12))
                });
                visual = cover;
            }
            else
            {
                // Placeholder of the same height when there is no image or it failed to load. Its
                // icon is scaled to 30% of the tile size.
                var noImg = new Grid { Height = height };
                noImg.SetResourceReference(Panel.BackgroundProperty, "TileImageBrush");
                noImg.Children.Add(new TextBlock
                {
                    Text = "🌐",
                    FontSize = size * 0.30,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
                visual = noImg;
            }
            var label = new TextBlock
            {
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(4, 6, 4, 0)
            };
            label.Inlines.Add(new System.Windows.Documents.Run((game.IsFavorite ? "★ " : "") + game.Name));
            label.SetResourceReference(TextBlock.ForegroundProperty, "TitleBrush");

            var info = new TextBlock
            {
                Text = game.PlayInfo,
                FontSize = 12,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(4, 0, 4, 6)
            };
            info.SetResourceReference(TextBlock.ForegroundProperty, "InfoBrush");

            var stack = new StackPanel();
            stack.Children.Add(visual);
            stack.Children.Add(label);
            stack.Children.Add(info);

            // Tag holds the item itself. UpdateTileHighlight compares it with Selected by
            // reference.
            var tile = new Border
            {
                Width = size,
                Margin = new Thickness(6),
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(8),
                ClipToBounds = true,
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = game,
                ToolTip = new TextBlock
                {
                    Text = string.IsNullOrWhiteSpace(game.Description)
                        ? game.Path : game.Description + "\n\n" + game.Path,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 380
                },
                Child = stack
            };
            // Setting GameList.SelectedItem raises the selection handler, which updates Selected
            // before a double click launches it.
            tile.MouseLeftButtonDown += (_, e) =>
            {
                GameList.SelectedItem = game;
                if (e.ClickCount == 2) Launch_Click(this, e);
            };
            return tile;
        }

        private void UpdateTileHighlight()
        {
            // Reference comparison on Tag: only the tile for the exact Selected instance gets the
            // accent border, and every other tile is reset to transparent.
            var brush = (Brush)FindResource("AccentBrush");
            foreach (var t in Tiles)
                t.BorderBrush = (t.Tag == Selected) ? brush : Brushes.Transparent;
        }

        /// <summary>Hintergrundbild hinter der Oberfläche, optional ausgeblendet.</summary>
        public void ApplyBackgroundImage(string path, double opacity)
        {
            // Decoded to at most 1920 px width. A missing or unreadable path gives null, which
            // removes the background image.
            BackgroundImage.Source = LoadBitmap(path, 1920);
            // Clamped because the value comes from the settings file and may lie outside 0 to 1.
            BackgroundImage.Opacity = Math.Clamp(opacity, 0, 1);
        }

        internal static BitmapImage LoadBitmap(string path, int decodeWidth = 0)
        {
            try
            {
                // Every failure, including a blank path, a missing file or an undecodable image,
                // yields null. Callers treat null as "no image".
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return null;
                var bmp = new BitmapImage();
                bmp.BeginInit();
                // With OnLoad the file is read completely during EndInit and not kept open, so it
                // can be replaced or deleted later.
                bmp.CacheOption = BitmapCacheOption.OnLoad;    // Datei danach freigeben
                bmp.UriSource = new Uri(path);
                // A decodeWidth of 0 keeps the full size. The height scales with the aspect ratio
                // because only the width is set.
                if (decodeWidth > 0) bmp.DecodePixelWidth = decodeWidth;   // kleinere Kopie im Speicher
                bmp.EndInit();
                // A frozen bitmap is immutable and can be used from any thread.
                bmp.Freeze();
                return bmp;
            }
            catch { return null; }
        }

        /// <summary>
        /// Holt die Seitensymbole im Hintergrund, ohne die Bedienung zu sperren.
        /// Bis zu vier Downloads laufen gleichzeitig, ein Speichervorgang zum Schluss.
        /// </summary>
        private async System.Threading.Tasks.Task FetchFaviconsAsync(List<GameItem> items)
        {
            // Caps concurrent downloads at four. The semaphore is disposed only after every task
            // has released it, because WhenAll is awaited inside the using scope.
            using var gate = new System.Threading.SemaphoreSlim(4);
            await System.Threading.Tasks.Task.WhenAll(items.Select(async item =>
            {
                await gate.WaitAsync();
                try
                {
                    string file = await CoverService.SaveFaviconAsync(item.Path, item.Name);
                    // An image set by the user during the download is kept, because only items
                    // that still have no image are filled.
                    if (file != null && string.IsNullOrEmpty(item.Image)) item.Image = file;
                }
                finally { gate.Release(); }
            }));
            // Saved once after all downloads instead of once per item.
            SaveGames();
            RefreshList(SearchBox.Text);
            if (Settings.FullView) RefreshFullView();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // NotesBox may still have focus, so its LostFocus commit might not have run yet.
            CommitNotes();                               // Notiz vor dem Schließen sichern
            SaveGames();
            base.OnClosing(e);
        }

        /// <summary>Sterne für die Bewertung aufbauen (5 Klickziele).</summary>
        private void BuildRatingStars()
        {
            for (int i = 0; i < 5; i++)
            {
                // A fresh local per iteration, so each click handler captures its own value 1 to 5
                // instead of the shared loop counter.
                int value = i + 1;
                var star = new TextBlock
                {
                    Text = "☆",
                    FontSize = 26,
                    Margin = new Thickness(0, 0, 6, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    ToolTip = Loc.F("{0} Stern(e)", value)
                };
                star.MouseLeftButtonDown += (_, _) => SetRating(value);
                ratingStars[i] = star;
                RatingPanel.Children.Add(star);
            }
            UpdateRatingDisplay();
        }

        private void SetRating(int value)
        {
            if (Selected == null) return;
            // Erneuter Klick auf den aktuellen Wert entfernt die Bewertung wieder
            Selected.Rating = (Selected.Rating == value) ? 0 : value;
            SaveGames();
            // Refreshed because the "Rating" sort order may change.
            RefreshList(SearchBox.Text);
            UpdateRatingDisplay();
        }

        private void UpdateRatingDisplay()
        {
            int rating = Selected?.Rating ?? 0;
            var accent = (Brush)FindResource("AccentBrush");
            var muted = (Brush)FindResource("MutedBrush");
            for (int i = 0; i < 5; i++)
            {
                // Stars before the rating are filled. For example, rating 3 fills stars 0 to 2 and
                // mutes stars 3 and 4. Null selection gives 0, so all are muted.
                bool on = i < rating;
                ratingStars[i].Text = on ? "★" : "☆";
                ratingStars[i].Foreground = on ? accent : muted;
            }
        }

        /// <summary>Notiz am Link sichern, wenn sie sich geändert hat. owner ist der Link, zu dem der Text gehört –
        /// Auswahl- und Fokuswechsel können in beliebiger Reihenfolge eintreffen.</summary>
        private void CommitNotes()
        {
            // Writes to notesOwner, not Selected, so text typed for one item is never stored on
            // the item selected next. Unchanged text causes no save.
            if (notesOwner == null || notesOwner.Notes == NotesBox.Text) return;
            notesOwner.Notes = NotesBox.Text;
            SaveGames();
        }

        private void EditDescription_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            // Cancelling the dialog leaves the description unchanged.
            var win = new DescriptionWindow(Selected.Name, Selected.Description) { Owner = this };
            if (win.ShowDialog() != true) return;
            Selected.Description = win.ResultText;
            SaveGames();
            InfoText.Text = string.IsNullOrWhiteSpace(Selected.Description)
                ? Loc.T("Keine Beschreibung vorhanden.") : Selected.Description;
            // Tooltips in the overview include the description, so the tiles are rebuilt.
            if (Settings.FullView) RefreshFullView();
        }

        private void NotesBox_LostFocus(object sender, RoutedEventArgs e) => CommitNotes();

        private void SelectSortMode()
        {
            // Guarded so setting the index from code does not save the settings again. An unknown
            // SortMode falls back to index 0, which is "Added".
            loadingSort = true;
            int index = Array.IndexOf(SortKeys, Settings.SortMode);
            SortBox.SelectedIndex = index < 0 ? 0 : index;
            loadingSort = false;
        }

        private void SortBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The -1 index set during OnLanguageChanged is ignored here as well.
            if (loadingSort || SortBox.SelectedIndex < 0) return;
            Settings.SortMode = SortKeys[SortBox.SelectedIndex];
            SaveSettings();
            RefreshList(SearchBox.Text);
        }

        public void RefreshTitle()
        {
            // The title gets a suffix when License.IsActivated returns false.
            Title = License.IsActivated()
                ? "URL & Videos Manager by Taltelio Calnovel"
                : "URL & Videos Manager by Taltelio Calnovel – " + Loc.T("Testversion");
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            new HelpWindow { Owner = this }.ShowDialog();
        }

        /// <summary>Menü „Werkzeuge": Lesezeichenimport, Sicherung und Wiederherstellung kennen die anderen Symbolleisten nicht.</summary>
        private void Tools_Click(object sender, RoutedEventArgs e)
        {
            // Entries tagged "full" are enabled only when License.IsActivated is true, and their
            // tooltip explains why when they are not.
            if (ToolsButton.ContextMenu == null) return;
            bool full = License.IsActivated();
            foreach (MenuItem mi in ToolsButton.ContextMenu.Items.OfType<MenuItem>()
                         .Where(m => m.Tag is string t && t == "full"))
            {
                mi.IsEnabled = full;
                mi.ToolTip = full ? null
                    : Loc.T("Nur in der registrierten Version. Seriencode im Menü Hilfe eingeben.");
            }
            // The context menu is opened by hand below the button, so it appears on a normal left
            // click.
            ToolsButton.ContextMenu.PlacementTarget = ToolsButton;
            ToolsButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            ToolsButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Lesezeichen aus einer exportierten HTML-Datei übernehmen.
        /// </summary>
        private async void Import_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.T("Lesezeichen-Datei auswählen"),
                Filter = Loc.T("Lesezeichen (*.html;*.htm)|*.html;*.htm|Alle Dateien (*.*)|*.*")
            };
            if (dlg.ShowDialog() != true) return;

            List<(string Name, string Url, string Folder)> found;
            // Read or parse errors are shown and end the import before anything is changed.
            try { found = UrlTools.ParseBookmarks(File.ReadAllText(dlg.FileName)); }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Loc.T("Lesezeichen importieren"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // bereits vorhandene Adressen überspringen, sonst lägen zehn gleiche Zeilen da
            var existing = new HashSet<string>(Games.Select(g => g.Path), StringComparer.OrdinalIgnoreCase);
            const int maxGames = 5000;
            var added = new List<GameItem>();
            int skipped = 0;
            foreach (var (name, url, _) in found)
            {
                // For example, a file with three bookmarks, one of which is already in the list,
                // gives added = 2 and skipped = 1.
                if (!existing.Add(url)) { skipped++; continue; }
                // At most 5000 new entries per import. Bookmarks after the cap are neither added
                // nor counted as skipped.
                if (added.Count >= maxGames) break;
                added.Add(new GameItem { Name = name, Path = url, Category = UrlTools.GuessCategory(url) });
            }

            // The message distinguishes a file without bookmarks from one whose addresses are all
            // known already.
            if (added.Count == 0)
            {
                string msg = found.Count == 0
                    ? Loc.T("In dieser Datei wurden keine Lesezeichen gefunden.")
                    : Loc.F("Keine neuen Links: alle {0} Adressen sind schon in der Liste.", skipped);
                MessageBox.Show(msg, Loc.T("Lesezeichen importieren"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            foreach (var g in added) Games.Add(g);
            SaveGames();
            RefreshList(SearchBox.Text);
            MessageBox.Show(
                Loc.F("{0} Link(s) importiert, {1} schon vorhanden.\n\n"
                    + "Die Seitensymbole werden jetzt im Hintergrund geladen. Du kannst weiterarbeiten.",
                    added.Count, skipped),
                Loc.T("Lesezeichen importieren"), MessageBoxButton.OK, MessageBoxImage.Information);
            // Started after the message box closes. The method is async void, so an exception from
            // the download is not caught here.
            await FetchFaviconsAsync(added);
        }

        /// <summary>Sicherung und Wiederherstellung gibt es nur in der registrierten Version.</summary>
        private bool RequireFullVersion()
        {
            // Returns true when activated. Otherwise it shows a message and returns false, and
            // callers return at once.
            if (License.IsActivated()) return true;
            MessageBox.Show(Loc.T("Die Sicherung gibt es nur in der registrierten Version.\n\n"
                + "Den Seriencode gibst du im Menü Hilfe ein."),
                Loc.T("Testversion"), MessageBoxButton.OK, MessageBoxImage.Information);
            return false;
        }

        /// <summary>Alles in eine ZIP-Datei packen, die auf einem anderen Rechner wiederhergestellt werden kann.</summary>
        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            if (!RequireFullVersion()) return;
            // Commits pending note text so it is part of the backup.
            CommitNotes();
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = Loc.T("Sicherung erstellen"),
                Filter = Loc.T("Sicherung (*.zip)|*.zip"),
                FileName = Loc.F("URLManager_Sicherung_{0:yyyy-MM-dd}.zip", DateTime.Now)
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                var opts = new JsonSerializerOptions { WriteIndented = true };
                // The JSON round trip creates separate copies, so rewriting image paths below does
                // not touch the live items or settings.
                var games = JsonSerializer.Deserialize<List<GameItem>>(
                                JsonSerializer.Serialize(Games)) ?? new List<GameItem>();
                var settings = JsonSerializer.Deserialize<AppSettings>(
                                JsonSerializer.Serialize(Settings)) ?? new AppSettings();
                // Deleted first because ZipArchiveMode.Create cannot open an existing file.
                if (File.Exists(dlg.FileName)) File.Delete(dlg.FileName);

                using (var zip = System.IO.Compression.ZipFile.Open(dlg.FileName,
                           System.IO.Compression.ZipArchiveMode.Create))
                {
                    // Vorschaubilder und Hintergrundbild mit einpacken, sonst fehlen sie auf dem anderen Rechner
                    var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Copies one image into the archive and returns its entry name. Missing files
                    // yield an empty path. Name clashes are numbered, for example a second
                    // "cover.png" becomes "cover_2.png".
                    string AddImage(string path)
                    {
                        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return "";
                        string entryName = Path.GetFileName(path);
                        string unique = entryName;
                        int n = 2;
                        // used tracks entry names, not source paths, so the same file referenced
                        // twice is stored twice under different names.
                        while (!used.Add(unique))
                            unique = Path.GetFileNameWithoutExtension(entryName) + "_" + n++
                                + Path.GetExtension(entryName);
                        zip.CreateEntryFromFile(path, "Bilder/" + unique);
                        return "Bilder/" + unique;
                    }
                    foreach (var g in games) g.Image = AddImage(g.Image);
                    settings.BackgroundImage = AddImage(settings.BackgroundImage);

                    // Written after the images so the stored JSON already holds the rewritten
                    // "Bilder/..." paths.
                    WriteEntry(zip, "links.json", JsonSerializer.Serialize(games, opts));
                    WriteEntry(zip, "settings.json", JsonSerializer.Serialize(settings, opts));
                }
                MessageBox.Show(Loc.F("Sicherung gespeichert:\n{0}\n\n"
                    + "Enthalten: {1} Link(s), Einstellungen und Bilder.", dlg.FileName, games.Count),
                    Loc.T("Sicherung"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.T("Die Sicherung ist fehlgeschlagen:\n") + ex.Message,
                    Loc.T("Sicherung"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static void WriteEntry(System.IO.Compression.ZipArchive zip, string name, string text)
        {
            // UTF-8 without a byte order mark, matching what JsonSerializer reads back in
            // Restore_Click.
            using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new System.Text.UTF8Encoding(false)))
                w.Write(text);
        }

        private static string ReadEntry(System.IO.Compression.ZipArchiveEntry entry)
        {
            using (var r = new StreamReader(entry.Open(), System.Text.Encoding.UTF8)) return r.ReadToEnd();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (!RequireFullVersion()) return;
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.T("Sicherung auswählen"),
                Filter = Loc.T("Sicherung (*.zip)|*.zip")
            };
            if (dlg.ShowDialog() != true) return;
            if (MessageBox.Show(Loc.T("Die aktuelle Linkliste und die Einstellungen werden durch die Sicherung ersetzt.\n\n"
                    + "Fortfahren?"),
                    Loc.T("Sicherung wiederherstellen"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            try
            {
                // Kept open for the whole try block because ExtractImage reads entries from it.
                using var zip = System.IO.Compression.ZipFile.OpenRead(dlg.FileName);
                // Zugehörige Bilder neben die bestehenden legen und die Pfade darauf umstellen
                string ExtractImage(string path)
                {
                    // Only paths that point into the archive's "Bilder/" folder are extracted.
                    // Other values, such as absolute paths or URLs, are kept as they are.
                    if (string.IsNullOrEmpty(path) || !path.StartsWith("Bilder/", StringComparison.Ordinal))
                        return path;
                    var entry = zip.GetEntry(path);
                    // A referenced entry that is missing from the archive leaves the item without
                    // an image.
                    if (entry == null) return "";
                    Directory.CreateDirectory(CoverService.CoverDir);
                    string name = Path.GetFileName(path);
                    string dest = Path.Combine(CoverService.CoverDir, name);
                    int n = 2;
                    // An existing file of the same size is reused. Otherwise a numbered name is
                    // tried, for example "a.png", then "a_2.png", then "a_3.png".
                    while (File.Exists(dest))
                    {
                        if (new FileInfo(dest).Length == entry.Length) return dest;   // schon vorhanden
                        dest = Path.Combine(CoverService.CoverDir,
                            Path.GetFileNameWithoutExtension(name) + "_" + n++ + Path.GetExtension(name));
                    }
                    entry.ExtractToFile(dest);
                    return dest;
                }

                // links.json is required, while settings.json is optional and falls back to
                // defaults.
                var linksEntry = zip.GetEntry("links.json")
                         ?? throw new InvalidDataException("Das ist keine gültige Sicherung (links.json fehlt).");
                var games = JsonSerializer.Deserialize<List<GameItem>>(ReadEntry(linksEntry)) ?? new List<GameItem>();
                var settingsEntry = zip.GetEntry("settings.json");
                var settings = settingsEntry == null ? new AppSettings()
                               : (JsonSerializer.Deserialize<AppSettings>(ReadEntry(settingsEntry)) ?? new AppSettings());
                // Images are extracted before Games and Settings are replaced, so a failure up to
                // here leaves the current data in place.
                foreach (var g in games) g.Image = ExtractImage(g.Image);
                settings.BackgroundImage = ExtractImage(settings.BackgroundImage);
                Games = games;
                Settings = settings;
                // Re-syncs Rubriken.Custom and the category lists with the restored settings.
                MigrateCategories();
                SaveGames();
                SaveSettings();
                ApplyAllSettings();      // Farben, Bild, Schrift, Fenster, Sortierung nachziehen
                // The old selection refers to an item from the replaced list, so the details are
                // cleared before the list is rebuilt.
                ClearDetails();
                RefreshList(SearchBox.Text);
                MessageBox.Show(Loc.F("Wiederhergestellt: {0} Link(s).", games.Count),
                    Loc.T("Sicherung"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.T("Die Wiederherstellung ist fehlgeschlagen:\n") + ex.Message,
                    Loc.T("Sicherung"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>Alle Oberflächenwerte nach dem Laden einer anderen Einstellungsdatei anwenden.</summary>
        private void ApplyAllSettings()
        {
            // Applies the same steps as the constructor, plus sort and view mode, to a Settings
            // object replaced while the window is open.
            App.ApplyTheme(Settings.BackgroundColor, Settings.PanelColor, Settings.PanelOpacity,
                Settings.TextColor, Settings.RoleColors, Settings.ButtonBackColor);
            ApplyBackgroundImage(Settings.BackgroundImage, Settings.BackgroundImageOpacity);
            App.ApplyFont(Settings.AppFont);
            Opacity = Settings.WindowOpacity;
            UpdateFpsCounter();
            SelectSortMode();
            ApplyViewMode();
        }

        private void ClearDetails()
        {
            Selected = null;
            // Resets the owner so a later CommitNotes cannot write the box text into the item that
            // was shown before.
            notesOwner = null;
            PreviewImage.Source = null;
            TitleText.Text = "URL & Videos Manager by Taltelio Calnovel";
            PathText.Text = "";
            InfoText.Text = "";
            NotesBox.Text = "";
            NotesBox.IsEnabled = false;
            UpdateRatingDisplay();
            UpdateEmptyText();
        }

        // ------------------------------------------------------------------
        // Ereignisse
        // ------------------------------------------------------------------
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => RefreshList(SearchBox.Text);

        private void GameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Must run before Selected and notesOwner change, so the text is stored on the item it
            // was typed for.
            CommitNotes();                                   // Notiz des bisher gewählten Links sichern
            Selected = GameList.SelectedItem as GameItem;
            UpdateTileHighlight();
            UpdateEmptyText();
            CategoryBox.IsEnabled = Selected != null;
            // From here on NotesBox text belongs to the new selection.
            notesOwner = Selected;
            NotesBox.Text = Selected?.Notes ?? "";
            NotesBox.IsEnabled = Selected != null;
            UpdateRatingDisplay();
            if (Selected == null) return;
            FavButton.Content = Loc.T(Selected.IsFavorite ? "★ Aus Favoriten entfernen" : "☆ Zu Favoriten");
            // Guarded so showing the item's category does not write it back or trigger a save.
            loadingCategory = true;
            CategoryBox.SelectedItem = CategoryOf(Selected);
            loadingCategory = false;
            TitleText.Text = Selected.Name;
            PathText.Text = Selected.Path;
            InfoText.Text = string.IsNullOrWhiteSpace(Selected.Description)
                ? Loc.T("Keine Beschreibung vorhanden.") : Selected.Description;
            // Loaded without a decode width, so the preview uses the image's full resolution.
            PreviewImage.Source = LoadBitmap(Selected.Image);
        }

        private void CategoryBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loadingCategory || Selected == null) return;
            if (!(CategoryBox.SelectedItem is string name)) return;
            // The "Ohne Rubrik" key is stored as an empty category, which CategoryOf maps back to
            // the same key.
            Selected.Category = (name == "Ohne Rubrik") ? "" : name;
            SaveGames();
            if (Settings.FullView) RefreshFullView();       // neuer Ort sichtbar machen
        }

        private static string ClipboardUrl()
        {
            try
            {
                if (!Clipboard.ContainsText()) return "";
                string text = Clipboard.GetText().Trim();
                bool looksLikeUrl = text.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    || text.StartsWith("www.", StringComparison.OrdinalIgnoreCase);
                return looksLikeUrl && UrlTools.Normalize(text) != null ? text : "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Case-insensitive path comparison. except skips the item being edited, so keeping its own
        /// address is not reported as a duplicate.
        /// </summary>
        private bool UrlExists(string url, GameItem except = null) =>
            Games.Any(g => !ReferenceEquals(g, except)
                && string.Equals(g.Path, url, StringComparison.OrdinalIgnoreCase));

        private static bool IsLocalFile(string path) =>
            !string.IsNullOrWhiteSpace(path) && !path.Contains("://") && Path.IsPathRooted(path);

        private void AddVideo_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.T("Videodateien auswählen"),
                Multiselect = true,
                Filter = VideoFilter
            };
            if (dlg.ShowDialog(this) != true) return;

            GameItem last = null;
            foreach (string file in dlg.FileNames)
            {
                // Files already in the list are skipped silently.
                if (UrlExists(file)) continue;            // gleiche Datei nicht doppelt
                var g = new GameItem
                {
                    Name = Path.GetFileNameWithoutExtension(file),
                    Path = file,
                    Category = "Video & Musik",
                };
                // Entries without a thumbnail simply keep no image.
                string thumb = CoverService.SaveVideoThumbFor(file, g.Name);
                if (thumb != null) g.Image = thumb;
                Games.Add(g);
                last = g;
            }
            // Nothing new means no save and no list refresh.
            if (last == null) return;
            SaveGames();
            RefreshList(SearchBox.Text);
            // Selects the last added file so its details are shown.
            GameList.SelectedItem = last;
        }

        private async void AddGame_Click(object sender, RoutedEventArgs e)
        {
            // The address field is prefilled from the clipboard when it holds something that looks
            // like a URL.
            var win = new UrlEditWindow(Settings.OrderedCategories(), "", ClipboardUrl(), "") { Owner = this };
            if (win.ShowDialog() != true) return;
            if (UrlExists(win.ResultUrl))
            {
                MessageBox.Show(Loc.T("Diese Adresse ist schon in der Liste."), "URL & Videos Manager by Taltelio Calnovel",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var item = new GameItem { Name = win.ResultName, Path = win.ResultUrl, Category = win.ResultCategory };
            Games.Add(item);
            SaveGames();
            RefreshList(SearchBox.Text);
            GameList.SelectedItem = item;

            // Das Symbol der Seite holen. Der Link ist schon gespeichert,
            // das Herunterladen dauert und soll die Bedienung nicht blockieren.
            string img = await CoverService.SaveFaviconAsync(item.Path, item.Name);
            // The user may have removed the item or set an image while the download ran. Only an
            // item still in the list and still without an image gets the icon.
            if (img != null && string.IsNullOrEmpty(item.Image) && Games.Contains(item))
                ApplyImageTo(item, img);
        }

        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            // Captured because Selected can change while the dialog is open or while the icon
            // download is awaited.
            var item = Selected;
            var win = new UrlEditWindow(Settings.OrderedCategories(), item.Name, item.Path, item.Category,
                                        edit: true, isFile: IsLocalFile(item.Path)) { Owner = this };
            if (win.ShowDialog() != true) return;
            if (UrlExists(win.ResultUrl, item))
            {
                MessageBox.Show(Loc.T("Diese Adresse ist schon in der Liste."), "URL & Videos Manager by Taltelio Calnovel",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Compared case-insensitively, so changing only the letter case does not start a new
            // icon download.
            bool urlChanged = !string.Equals(item.Path, win.ResultUrl, StringComparison.OrdinalIgnoreCase);
            item.Name = win.ResultName;
            item.Path = win.ResultUrl;
            item.Category = win.ResultCategory;
            SaveGames();
            RefreshList(SearchBox.Text);
            GameList.SelectedItem = item;
            if (Settings.FullView) RefreshFullView();

            // Symbol holen, wenn die Adresse geändert wurde und es noch keines gibt.
            if (urlChanged && string.IsNullOrEmpty(item.Image))
            {
                string img = await CoverService.SaveFaviconAsync(item.Path, item.Name);
                if (img != null && string.IsNullOrEmpty(item.Image) && Games.Contains(item))
                    ApplyImageTo(item, img);
            }
        }

        private async void CopyUrl_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            // einen Moment aufblitzend statt ein Fenster á la „Kopiert"
            var item = Selected;
            try
            {
                Clipboard.SetText(item.Path);
                PathText.Text = Loc.T("✔ Adresse kopiert");
                await System.Threading.Tasks.Task.Delay(1500);
                // The address text is restored only if the same item is still selected. Otherwise
                // the newer selection's details stay.
                if (Selected == item) PathText.Text = item.Path;
            }
            catch
            {
                MessageBox.Show(Loc.T("Kopieren nicht möglich. Markiere die Adresse und kopiere sie mit Strg + C."), "URL & Videos Manager by Taltelio Calnovel",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Launch_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null)
            {
                MessageBox.Show(Loc.T("Bitte zuerst einen Link auswählen."), "URL & Videos Manager by Taltelio Calnovel",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Für Websites die normalisierte Adresse (fehlendes https:// ergänzt), für Dateien der Pfad.
            string url = IsLocalFile(Selected.Path) ? Selected.Path : UrlTools.Normalize(Selected.Path);
            // A local file that no longer exists is reported instead of being passed to the shell.
            if (url != null && IsLocalFile(url) && !File.Exists(url))
            {
                MessageBox.Show(Loc.F("Die Datei wurde nicht gefunden:\n{0}", url), "URL & Videos Manager by Taltelio Calnovel",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (url == null)
            {
                MessageBox.Show(Loc.T("Die Webadresse ist ungültig. Mit „Bearbeiten“ kannst du sie korrigieren."),
                    "URL & Videos Manager by Taltelio Calnovel", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                // With UseShellExecute the path or URL opens in its default application.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                { UseShellExecute = true });
                // „Zuletzt benutzt" / meistgenutzt: nur Adressen, die wirklich aufgerufen wurden.
                Selected.PlayCount++;
                Selected.LastPlayed = DateTime.Now;
                SaveGames();
                // Liste erst nach dem Start neu ordnen, sonst springt der frisch umgestellte
                // Link mitten im Aufruf weg.
                Dispatcher.BeginInvoke(new Action(() => RefreshList(SearchBox.Text)),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, Loc.T("Startfehler"), MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private void RemoveGame_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            if (MessageBox.Show(Loc.F("„{0}“ aus der Liste entfernen?", Selected.Name),
                "URL & Videos Manager by Taltelio Calnovel", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // The item is removed from Games, and SaveGames writes the shortened list. Image files
            // on disk are left alone.
            Games.Remove(Selected);
            Selected = null;
            SaveGames();
            RefreshList(SearchBox.Text);
            ClearDetails();
        }

        private void Favorite_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            Selected.IsFavorite = !Selected.IsFavorite;
            SaveGames();
            RefreshList(SearchBox.Text);             // bei „nur Favoriten“ kann die Auswahl hier wegfallen
            // With the favourites filter on, RefreshList can drop the selection and leave Selected
            // null, hence the null-conditional check.
            FavButton.Content = Loc.T(Selected?.IsFavorite == true ? "★ Aus Favoriten entfernen" : "☆ Zu Favoriten");
        }

        private void FavFilter_Click(object sender, RoutedEventArgs e)
        {
            favoritesOnly = !favoritesOnly;
            if (favoritesOnly)
            {
                // Accent background with black text marks the filter as active. ClearValue below
                // returns the button to its styled look.
                FavFilterButton.Background = (Brush)FindResource("AccentBrush");
                FavFilterButton.Foreground = Brushes.Black;
            }
            else
            {
                FavFilterButton.ClearValue(Control.BackgroundProperty);
                FavFilterButton.ClearValue(Control.ForegroundProperty);
            }
            RefreshList(SearchBox.Text);
        }

        private void CoverSearch_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) { MessageBox.Show(Loc.T("Bitte zuerst einen Link auswählen."), Loc.T("Bild suchen"), MessageBoxButton.OK, MessageBoxImage.Information); return; }
            var win = new CoverSearchWindow(Selected.Name, Selected.Path) { Owner = this };
            // The image is applied only after a confirmed dialog that returned a non-empty path.
            if (win.ShowDialog() == true && !string.IsNullOrEmpty(win.ResultPath))
                ApplyNewImage(win.ResultPath);
        }

        private void ApplyNewImage(string path)
        {
            if (Selected == null) return;
            ApplyImageTo(Selected, path);
        }

        /// <summary>Bild an einem Link setzen.</summary>
        private void ApplyImageTo(GameItem item, string path)
        {
            item.Image = path;
            SaveGames();
            // Re-running the selection handler reloads every detail field, including the preview.
            // The handler does not read its arguments, so nulls are passed.
            if (ReferenceEquals(Selected, item)) GameList_SelectionChanged(null, null);
            if (Settings.FullView) RefreshFullView();
        }

        private void ChangeImage_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null) return;
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.T("Vorschaubild auswählen"),
                Filter = Loc.T("Bilder|*.jpg;*.jpeg;*.png;*.bmp;*.webp|Alle Dateien|*.*")
            };
            if (dlg.ShowDialog() != true) return;
            // The chosen file is passed through CoverService.ImportFile, and its result is applied
            // as the image path.
            ApplyNewImage(CoverService.ImportFile(dlg.FileName, Selected.Name));
        }

        private void OpenImageFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Created first so the folder can be opened even before any image was saved.
                Directory.CreateDirectory(CoverService.CoverDir);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CoverService.CoverDir) { UseShellExecute = true });
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, Loc.T("Bilder-Ordner"), MessageBoxButton.OK, MessageBoxImage.Warning); }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // SettingsWindow gets the live Settings object. Only a confirmed dialog leads to
            // saving and applying it below.
            var win = new SettingsWindow(Settings) { Owner = this };
            // OK übernimmt auch die Sprache.
            if (win.ShowDialog() != true) return;
            SaveSettings();
            // Applied before OnLanguageChanged so the rebuilt UI texts use the new language.
            Loc.Apply(Settings.Language);
            ApplyAllSettings();      // Farben, Bild, Schrift, Framezähler, Fenster
            OnLanguageChanged();
            if (Settings.FullView) RefreshFullView();
        }

        private void Lang_Click(object sender, RoutedEventArgs e)
        {
            // Schnelle Umschaltung für zwei Sprachen; ausführlicher in den Einstellungen
            Settings.Language = Loc.Language == "en" ? "de" : "en";
            SaveSettings();
            Loc.Apply(Settings.Language);
            OnLanguageChanged();
        }

        /// <summary>Rubrikenliste neu aufbauen und Oberfläche an die aktuelle Sprache anpassen.</summary>
        private void FillCategoryBox()
        {
            // Guarded so refilling the box and restoring the selected category do not change the
            // item's category.
            loadingCategory = true;
            CategoryBox.Items.Clear();
            foreach (string c in Settings.OrderedCategories()) CategoryBox.Items.Add(c);
            // Restores the selected item's category after the refill, because clearing Items also
            // clears the selection.
            if (Selected != null) CategoryBox.SelectedItem = CategoryOf(Selected);
            loadingCategory = false;
        }

        private void OnLanguageChanged()
        {
            LangButton.Content = Loc.Language == "en" ? "🌐 Deutsch" : "🌐 English";
            FillCategoryBox();
            RefreshTitle();
            loadingSort = true;
            int sort = SortBox.SelectedIndex;
            // Setting -1 and then the old index forces the box to render the selected item's text
            // again in the new language. loadingSort keeps both steps from saving or refreshing.
            SortBox.SelectedIndex = -1;        // löst die Auswahl neu, damit neue Texte übernommen werden
            SortBox.SelectedIndex = sort < 0 ? 0 : sort;
            loadingSort = false;
            // Rebuilds the list and overview so their texts use the new language.
            RefreshList(SearchBox.Text);
            if (Selected != null)
            {
                FavButton.Content = Loc.T(Selected.IsFavorite ? "★ Aus Favoriten entfernen" : "☆ Zu Favoriten");
                InfoText.Text = string.IsNullOrWhiteSpace(Selected.Description)
                    ? Loc.T("Keine Beschreibung vorhanden.") : Selected.Description;
            }
            else FavButton.Content = Loc.T("☆ Zu Favoriten");
            // Clears or refills the stars and hint for the current selection after the rebuild.
            UpdateRatingDisplay();
            UpdateEmptyText();
        }
    }
}
