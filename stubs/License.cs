// STAND-IN: Die Lizenzprüfung des Herstellers (Seriencode, Aktivierung) gehört nicht zu diesem
// Quelltext und ist hier nicht zu haben. Dieser Ersatz antwortet immer „nicht aktiviert“:
// kein Schlüssel, keine Einstellung, keine Datei und kein Datum schaltet ihn frei.
// Sicherung und Wiederherstellung bleiben damit gesperrt.
namespace GameExplorerLite;

public static class License
{
    /// <summary>Ist die Vollversion freigeschaltet? Der Ersatz sagt immer nein.</summary>
    public static bool IsActivated() => false;
}
