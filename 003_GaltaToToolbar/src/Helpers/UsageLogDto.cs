using System.Text.Json;

namespace GaltaTo.Toolbar.Helpers;

/// <summary>
/// Body posted to the usage log service; JsonDetails holds the log type's own payload.
/// </summary>
public class UsageLogDto
{
    public string LogType { get; set; }
    public string AutodeskUsername { get; set; }
    public JsonElement JsonDetails { get; set; }
}
