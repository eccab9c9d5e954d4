// Stands in for the Facebook SDK for Unity (v6 API: FB, FBResult, FacebookDelegate, HttpMethod): a local sign-in
// service. The test user and friends come from one settings file, fb-testusers.json beside the program (env
// FB_TESTUSERS_FILE may name another). Answers arrive on a later frame, as from the real service; app requests and
// feed posts are logged and answered.
using System;
using System.Collections.Generic;
using System.IO;
using Facebook;
using UnityEngine;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate(FBResult result);

    /// <summary>
    /// Only GET exists here, whereas the SDK's HttpMethod also has POST and DELETE. API ignores its
    /// method argument.
    /// </summary>
    public enum HttpMethod { GET }

    // The SDK's scene object: hands answers to the game on the next frame.
    public class FBPlugin : MonoBehaviour
    {
        readonly Queue<Action> m_Pending = new Queue<Action>();

        internal void Enqueue(Action answer)
        {
            m_Pending.Enqueue(answer);
        }

        void Update()
        {
            for (int n = m_Pending.Count; n > 0; n--)
                m_Pending.Dequeue()();
        }

        void OnDestroy()
        {
            FB.PluginDestroyed(this);
        }
    }
}

public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

// FB is a global class in the SDK (ServerRequest.cs uses it without "using Facebook").
public static class FB
{
    static Dictionary<string, object> s_Settings;
    static HideUnityDelegate s_OnHideUnity;
    static FBPlugin s_Plugin;
    static int s_RequestCount;

    static bool s_Initialized;
    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = string.Empty;
    public static string AccessToken { get; private set; } = string.Empty;

    /// <summary>
    /// Unlike the SDK's Init, no app id is read and nothing is contacted. The settings file is read
    /// on each call.
    /// </summary>
    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
    {
        string path = Environment.GetEnvironmentVariable("FB_TESTUSERS_FILE");
        if (string.IsNullOrEmpty(path))
            path = Path.Combine(AppContext.BaseDirectory, "fb-testusers.json");
        s_Settings = File.Exists(path) ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
        if (s_Settings == null)
            Debug.LogWarning("[FB] no test users in " + path);
        s_OnHideUnity = onHideUnity;
        s_Initialized = true;
        Plugin().Enqueue(() => { if (onInitComplete != null) onInitComplete(); });
    }

    // The login dialog: the test user accepts or cancels as the settings' "login" says.
    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        if (!s_Initialized)
        {
            Answer(callback, null, "FB.Init() has to be called first");
            return;
        }
        // scope is only logged. No permissions are requested or checked, unlike the SDK's login,
        // which asks the user to grant them.
        Debug.Log("[FB] Login " + scope);
        Dialog(() =>
        {
            Dictionary<string, object> user = User();
            if (user != null && Str(s_Settings, "login") == "accept")
            {
                IsLoggedIn = true;
                UserId = Str(user, "id");
                AccessToken = Str(user, "access_token");
                return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", UserId }, { "access_token", AccessToken } }));
            }
            return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "is_logged_in", false }, { "cancelled", true } }));
        }, callback);
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback = null)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, null, "An active access token must be used to query information about the current user.");
            return;
        }
        string error;
        // Answered from the settings file, not by a Graph API request over the network.
        string text = FBGraph.Answer(query, s_Settings, out error);
        Answer(callback, text, error);
    }

    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
        int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, null, "not logged in");
            return;
        }
        // The SDK shows a request dialog to the user. Here the recipients are picked without one,
        // filters is ignored, and excludeIds and maxRecipients apply only when to is null.
        Dialog(() =>
        {
            List<object> ids = new List<object>();
            if (to != null)
            {
                foreach (string one in to)
                {
                    Dictionary<string, object> friend = FBGraph.FindFriend(s_Settings, one);
                    if (friend != null)
                        ids.Add(Str(friend, "id"));
                }
            }
            else
            {
                // The friend selector: the test user picks every invitable friend not excluded.
                foreach (Dictionary<string, object> friend in FBGraph.Friends(s_Settings, false))
                {
                    string id = Str(friend, "id");
                    if ((excludeIds == null || Array.IndexOf(excludeIds, id) < 0) && (maxRecipients == null || ids.Count < maxRecipients))
                        ids.Add(id);
                }
            }
            if (ids.Count == 0)
                return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "cancelled", true } }));
            string requestId = (1000000 + (++s_RequestCount)).ToString();
            Debug.Log(string.Format("[FB] AppRequest {0} \"{1}\" ({2}) data={3} to {4}", requestId, message, title, data, string.Join(",", ids)));
            return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "request", requestId }, { "to", ids } }));
        }, callback);
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
        string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
        Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, null, "not logged in");
            return;
        }
        // Nothing is posted, whereas the SDK opens a feed dialog. Only some arguments are logged,
        // and properties is ignored.
        Dialog(() =>
        {
            string postId = UserId + "_" + (++s_RequestCount);
            Debug.Log(string.Format("[FB] Feed {0} to \"{1}\": {2} | {3} | {4} | {5} | {6}", postId, toId, link, linkName, linkCaption, linkDescription, picture));
            return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "id", postId } }));
        }, callback);
    }

    internal static Dictionary<string, object> User()
    {
        return s_Settings == null ? null : s_Settings.ContainsKey("user") ? s_Settings["user"] as Dictionary<string, object> : null;
    }

    internal static string Str(Dictionary<string, object> dict, string key)
    {
        object value;
        return dict != null && dict.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }

    // A dialog covers the game while open: onHideUnity(false) now, onHideUnity(true) before the answer.
    static void Dialog(Func<FBResult> answer, FacebookDelegate callback)
    {
        if (s_OnHideUnity != null)
            s_OnHideUnity(false);
        Plugin().Enqueue(() =>
        {
            FBResult result = answer();
            if (s_OnHideUnity != null)
                s_OnHideUnity(true);
            if (callback != null)
                callback(result);
        });
    }

    static void Answer(FacebookDelegate callback, string text, string error)
    {
        if (error != null)
            Debug.LogWarning("[FB] " + error);
        Plugin().Enqueue(() => { if (callback != null) callback(new FBResult(text, error)); });
    }

    static FBPlugin Plugin()
    {
        if (s_Plugin == null)
        {
            GameObject go = new GameObject("UnityFacebookSDKPlugin");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_Plugin = go.AddComponent<FBPlugin>();
        }
        return s_Plugin;
    }

    // The SDK object went away with the scene (EngineLoop.Reset): the session ends with it.
    internal static void PluginDestroyed(FBPlugin plugin)
    {
        if (plugin != s_Plugin)
            return;
        s_Plugin = null;
        s_Initialized = false;
        IsLoggedIn = false;
        UserId = string.Empty;
        AccessToken = string.Empty;
        s_OnHideUnity = null;
    }
}
