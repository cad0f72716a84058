/*
 * Exercises UrlTools. Normalize trims typed text, adds https when there is no scheme, returns
 * accepted addresses unchanged and gives null for unusable ones. The tests also cover NameFromUrl,
 * GuessCategory's hint matching, and ParseBookmarks, which reads a bookmark export into (title,
 * address, folder) tuples. The first test feeds Normalize's result into the other two calls, as
 * happens when an address is typed in.
 */
using GameExplorerLite;

namespace UrlVideosManager.Tests;

public class UrlToolsTests
{
    [Fact]
    public void TypedAddressIsCompletedWithNameAndCategory()
    {
        // Surrounding spaces are trimmed and https is added because no scheme was typed;
        // NameFromUrl then drops the www prefix.
        string url = UrlTools.Normalize("  www.heise.de/news ");

        Assert.Equal("https://www.heise.de/news", url);
        Assert.Equal("heise.de", UrlTools.NameFromUrl(url));
        Assert.Equal("Technik & IT", UrlTools.GuessCategory(url));
        Assert.Null(UrlTools.Normalize("test"));
    }

    /// <summary>
    /// A file scheme is refused even though ftp and mailto pass, and a single-word host is refused
    /// unless it is localhost.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("www.bei spiel.de")]          // Leerzeichen in der Adresse
    [InlineData("mailto:")]                   // mailto ohne Empfänger
    [InlineData("file:///C:/video.mp4")]      // anderes Schema
    [InlineData("https://intranet")]          // einzelnes Wort als Host
    [InlineData("https://:80")]               // kein Host
    public void UnusableInputIsRefused(string input) => Assert.Null(UrlTools.Normalize(input));

    /// <summary>
    /// Accepted input comes back character for character, so no trailing slash is added to a bare
    /// host.
    /// </summary>
    [Theory]
    [InlineData("mailto:info@beispiel.de")]
    [InlineData("http://example.com")]        // vorhandenes Schema bleibt
    [InlineData("ftp://ftp.example.org/pub")]
    [InlineData("http://localhost:3000")]
    [InlineData("http://127.0.0.1:8080")]     // IP-Adressen ohne Punkt-Regel
    [InlineData("http://[::1]/")]
    public void AcceptedAddressesStayAsTyped(string input) => Assert.Equal(input, UrlTools.Normalize(input));

    /// <summary>
    /// An empty string means no category. Hints are matched against host and path in a fixed order,
    /// and a host hint only counts when it is the whole host or a suffix after a dot.
    /// </summary>
    [Theory]
    [InlineData("https://teams.microsoft.com", "Arbeit & Büro")]    // erste passende Rubrik gewinnt
    [InlineData("https://www.apple.com/music/", "Video & Musik")]    // auch der Pfad zählt
    [InlineData("http://127.0.0.1:8080", "Server & Netzwerk")]       // IP-Adresse
    [InlineData("https://www.netflix.com", "Video & Musik")]         // „x.com“ nur als eigener Host
    [InlineData("https://www.xbox.com", "Spiele")]
    [InlineData("https://x.com/home", "Soziale Medien")]
    [InlineData("https://www.beispiel.de", "")]                      // kein klarer Hinweis
    [InlineData("keine adresse", "")]
    public void CategoryIsGuessedOnlyOnClearHints(string url, string expected) =>
        Assert.Equal(expected, UrlTools.GuessCategory(url));

    [Fact]
    public void NameFromUrlKeepsHostWithoutWwwAndTextThatIsNoUrl()
    {
        // Subdomains other than www stay in the name, and text that is no URL is returned as it
        // is.
        Assert.Equal("blog.example.org", UrlTools.NameFromUrl("https://blog.example.org/a"));
        Assert.Equal("kein Link", UrlTools.NameFromUrl("kein Link"));
    }

    [Fact]
    public void BookmarksAreReadWithFoldersEntitiesAndSkipping()
    {
        // The sample covers a top-level link with an empty folder and a folder name containing an
        // entity and inline tags. It also has an entity-encoded HREF, a skipped javascript link, a
        // nested folder, a blank title and an address without a scheme.
        const string html = """
            <!DOCTYPE NETSCAPE-Bookmark-file-1>
            <DL><p>
                <DT><A HREF="https://oben.example.com/">Ganz oben</A>
                <DT><H3 ADD_DATE="1">Arbeit &amp; <b>Büro</b></H3>
                <DL><p>
                    <DT><A HREF="https://a.example.com/?x=1&amp;y=2">Tom &amp; Jerry</A>
                    <DT><A HREF="javascript:alert(1)">Bookmarklet</A>
                    <DT><H3>Innen</H3>
                    <DL><p>
                        <DT><A HREF="https://b.example.com/" ICON="data:x">   </A>
                    </DL><p>
                    <DT><A HREF="www.c.example.com">Nach innen</A>
                </DL><p>
            </DL>
            """;

        // The folder in effect follows the DL nesting: an H3 names the next block, and closing
        // that block returns to the enclosing folder.
        var found = UrlTools.ParseBookmarks(html);

        Assert.Equal(new[]
        {
            ("Ganz oben", "https://oben.example.com/", ""),
            ("Tom & Jerry", "https://a.example.com/?x=1&y=2", "Arbeit & Büro"),
            ("b.example.com", "https://b.example.com/", "Innen"),        // leerer Titel → Name aus Adresse
            ("Nach innen", "https://www.c.example.com", "Arbeit & Büro"), // nach </DL> wieder der äußere Ordner
        }, found);
    }

    /// <summary>
    /// A page without any links gives an empty result rather than null.
    /// </summary>
    [Fact]
    public void BookmarksFileWithoutLinksGivesNothing() =>
        Assert.Empty(UrlTools.ParseBookmarks("<html><body>Keine Lesezeichen</body></html>"));
}
