/*
 * Describes one library entry and its play statistics. PlayInfo turns the rating, open count and
 * last date into localized text, and ToString puts a favourite star before the name and adds that
 * text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GameExplorerLite;

public class GameItem
{
    public int PlayCount { get; set; }
    public bool IsFavorite { get; set; }
    public System.DateTime? LastPlayed { get; set; }
    public int Rating { get; set; }

    [JsonIgnore]
    public string PlayInfo
    {
        get
        {
            var lines = new List<string>();
            // Clamping caps stars at five, so Rating 3 gives ★★★☆☆, and 0 or less adds no star
            // line.
            var r = System.Math.Clamp(Rating, 0, 5);
            if (r > 0) lines.Add(new string('★', r) + new string('☆', 5 - r));
            // The last date is shown only once the count is above zero.
            lines.Add(PlayCount == 0
                ? Loc.T("Noch nie geöffnet")
                : Loc.F("Geöffnet: {0} Mal", PlayCount) + (LastPlayed is System.DateTime d ? Loc.F("  ·  Zuletzt: {0:dd.MM.yyyy}", d) : ""));
            return string.Join("\n", lines);
        }
    }

    public string Name { get; set; } = "";
    public string Path { get; set; } = "";
    public string Image { get; set; } = "";
    public string Description { get; set; } = "";
    public string Category { get; set; } = "";
    public string Notes { get; set; } = "";

    /// <inheritdoc />
    public override string ToString() => (IsFavorite ? "★ " : "") + Name + "\n" + PlayInfo;
}
