using System.Collections.Generic;

// Builds the request envelope the game server reads: {"cmd": command, "pl": payload}.
public static class RequestFactory
{
    public static Dictionary<string, object> CreateRequestDictionary(string command, Dictionary<string, object> payload)
    {
        return new Dictionary<string, object> { { "cmd", command }, { "pl", payload } };
    }
}
