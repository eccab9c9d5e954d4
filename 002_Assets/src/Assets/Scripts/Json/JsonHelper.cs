using System.Collections.Generic;

// A decoded JSON object (from a dictionary or a JSON text); a missing key reads as null.
public class JsonHelper
{
    private Dictionary<string, object> m_content;

    public JsonHelper(object json)
    {
        if (json is string)
            json = MiniJSON.Json.Deserialize((string)json);
        m_content = json as Dictionary<string, object> ?? new Dictionary<string, object>();
    }

    public object this[string key]
    {
        get
        {
            object value;
            return m_content.TryGetValue(key, out value) ? value : null;
        }
    }

    public Dictionary<string, object> ContentDictionary { get { return m_content; } }
}
