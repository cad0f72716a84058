/*
 * Checks three things: the display text GameItem builds from rating, open count, last-opened date
 * and favorite flag; how Rubriken merges custom categories into its lists; and Loc's formatting
 * and language resolution. Two tests change process-wide state (Rubriken.Custom and
 * CurrentUICulture) and restore it in finally, so other tests see the original values even when an
 * assert fails.
 */
using System.Globalization;
using GameExplorerLite;

namespace UrlVideosManager.Tests;

public class ModelTests
{
    [Fact]
    public void InfoTextShowsRatingOpensAndFavorite()
    {
        var item = new GameItem
        {
            Name = "Heise", Rating = 3, PlayCount = 2, IsFavorite = true,
            LastPlayed = new DateTime(2026, 3, 4)
        };

        // PlayInfo puts a line of filled and empty stars out of five first, then the open count
        // and last date; ToString adds a star and the name in front because IsFavorite is set.
        Assert.Equal("★★★☆☆\nGeöffnet: 2 Mal  ·  Zuletzt: 04.03.2026", item.PlayInfo);
        Assert.Equal("★ Heise\n★★★☆☆\nGeöffnet: 2 Mal  ·  Zuletzt: 04.03.2026", item.ToString());
    }

    /// <summary>
    /// A rating of zero or below drops the star line entirely, as the negative rating with one open
    /// shows.
    /// </summary>
    [Theory]
    [InlineData(0, 0, null, "Noch nie geöffnet")]                  // ohne Bewertung keine Sternzeile
    [InlineData(9, 0, null, "★★★★★\nNoch nie geöffnet")]         // Bewertung auf 5 begrenzt
    [InlineData(-2, 1, null, "Geöffnet: 1 Mal")]                   // ohne Datum kein „Zuletzt“
    public void InfoTextRules(int rating, int count, DateTime? last, string expected) =>
        Assert.Equal(expected, new GameItem { Rating = rating, PlayCount = count, LastPlayed = last }.PlayInfo);

    [Fact]
    public void OwnCategoriesJoinTheCategoryLists()
    {
        // Custom is static and shared by all tests, so it is saved here and put back in finally.
        var before = Rubriken.Custom;
        try
        {
            Rubriken.Custom = new List<string> { "Rezepte" };

            // Names is BuiltIn followed by Custom in that order, All adds None at the end, and
            // Original holds no custom entries.
            Assert.Equal(Rubriken.BuiltIn.Append("Rezepte"), Rubriken.Names);
            Assert.Equal(Rubriken.Names.Append(Rubriken.None), Rubriken.All);
            Assert.DoesNotContain("Rezepte", Rubriken.Original);
        }
        finally { Rubriken.Custom = before; }
    }

    [Fact]
    public void TextsAreFormattedAndLanguageIsResolved()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            // F fills placeholders like string.Format; T returns the key itself when no
            // translation exists.
            Assert.Equal("5 Link(s)", Loc.F("{0} Link(s)", 5));
            Assert.Equal("Ohne Übersetzung", Loc.T("Ohne Übersetzung"));
            Assert.Equal("en", Loc.Resolve("en"));
            Assert.Equal("de", Loc.Resolve("de"));

            // An empty or null language means automatic: a German regional culture resolves to de.
            CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
            Assert.Equal("de", Loc.Resolve(""));              // Automatik nach Systemsprache
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal("en", Loc.Resolve(null));            // alles außer Deutsch → Englisch
            Assert.Equal("en", Loc.Resolve("fr"));
        }
        finally { CultureInfo.CurrentUICulture = culture; }
    }
}
