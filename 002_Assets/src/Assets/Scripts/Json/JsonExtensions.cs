/*
 * Serializes a request dictionary to JSON text with MiniJSON, as LargeCmd does.
 */
using System.Collections.Generic;

public static class JsonExtensions
{
    public static string ToJson(this Dictionary<string, object> dictionary)
    {
        return MiniJSON.Json.Serialize(dictionary);
    }
}
