using System;
using System.Text;
using System.Text.Json;

/// <summary>
/// Turns an object (the realms' LevelData[]) into bytes for RPCs and player properties and back:
/// the type's name on the first line, then the object as JSON of its public fields.
/// </summary>
public static class CustomStream
{
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

    public static byte[] ObjectToByteArray(object obj)
    {
        Type type = obj.GetType();
        string json = JsonSerializer.Serialize(obj, type, Options);
        return Encoding.UTF8.GetBytes(type.AssemblyQualifiedName + "\n" + json);
    }

    public static object ByteArrayToObject(byte[] bytes)
    {
        string text = Encoding.UTF8.GetString(bytes);
        int lineEnd = text.IndexOf('\n');
        Type type = Type.GetType(text.Substring(0, lineEnd));
        return JsonSerializer.Deserialize(text.Substring(lineEnd + 1), type, Options);
    }
}
