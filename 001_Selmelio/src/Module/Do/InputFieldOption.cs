using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

/// <summary>
/// One choice of a select, list or checkbox field: the text shown and the value posted.
/// </summary>
public class InputFieldOption : iSerializable
{
    public InputFieldOption() { }

    public InputFieldOption(string label, string value)
    {
        Label = label;
        Value = value;
    }

    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }

    public override string ToString() => $"{Label} ({Value})";
}
