// Stands in for Facebook.MiniJSON.Json (the MiniJSON copy inside the Facebook SDK): hands on to the MiniJSON replacement.
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
