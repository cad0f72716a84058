using System.Collections.Generic;
using System.Linq;

namespace GameExplorerLite;

/// <summary>
/// Die Rubriken einer Videobibliothek: eingebaute plus ohne Rubrik, dazu die vom Benutzer
/// selbst angelegten (liegen in den Einstellungen).
/// </summary>
public static class Rubriken
{
    /// <summary>
    /// Always the last entry of All and Original; Names leaves it out.
    /// </summary>
    public const string None = "Ohne Rubrik";

    public static readonly string[] BuiltIn =
    {
        "Arbeit & Büro", "Technik & IT", "Server & Netzwerk", "Soziale Medien", "Nachrichten",
        "Video & Musik", "Shopping", "Finanzen & Banking", "Lernen & Wissen", "Reisen & Karten",
        "Spiele", "Behörden & Service"
    };

    /// <summary>Eingebaute plus vom Benutzer angelegte Rubriken, aber ohne „Ohne Rubrik“.</summary>
    public static string[] Names => BuiltIn.Concat(Custom).ToArray();

    /// <summary>Alle Auswahlpunkte inklusive „Ohne Rubrik“.</summary>
    public static string[] All => Names.Concat(new[] { None }).ToArray();

    /// <summary>Vom Benutzer angelegte Rubriken (stehen in der Einstellungs-Datei).</summary>
    public static List<string> Custom { get; set; } = new();

    /// <summary>
    /// Built once when the type initializes, from BuiltIn and None only, so rubrics added to Custom
    /// later never appear here, unlike in All.
    /// </summary>
    public static readonly string[] Original = BuiltIn.Concat(new[] { None }).ToArray();
}
