using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// The save-file encoding: a value is written as JSON text and read back as the same value.
/// </summary>
public static class FileSerializer
{
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string SerializeToString(string value)
    {
        return JsonSerializer.Serialize(value, Options);
    }

    public static T DeserializeFromString<T>(string serialized)
    {
        return JsonSerializer.Deserialize<T>(serialized);
    }
}
