/*
 * Holds one save slot's metadata for JSON serialization. The payload text is kept out of the JSON
 * and is read lazily through a delegate, and assigning the payload directly discards that
 * delegate.
 */
using Newtonsoft.Json;

namespace GalviVo.Game.Save;

public sealed class GameSaveSlotEntry
{
    private string _payload;

    public string Id { get; set; } = string.Empty;
    public string Type { get; set; } = "manual";
    public string SlotName { get; set; } = string.Empty;
    public string CreatedAtIso { get; set; } = string.Empty;
    public long CreatedAtUnixMilliseconds { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public int GameMonth { get; set; }
    public string PayloadFile { get; set; } = string.Empty;

    [JsonIgnore]
    public string PayloadJson
    {
        // Reads at most once. A missing loader, or a null result from it, gives an empty string,
        // and whatever is read is cached in the field.
        get => _payload ??= LoadPayload?.Invoke() ?? string.Empty;
        set
        {
            _payload = value ?? string.Empty;
            LoadPayload = null;
        }
    }

    internal System.Func<string> LoadPayload { get; set; }
}
