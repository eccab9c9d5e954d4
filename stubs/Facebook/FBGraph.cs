// Stands in for the Facebook Graph API service behind FB.API: answers "/[vX.Y/]{id|me}[/picture]?fields=..." from the
// test user and friends of fb-testusers.json (fields id, name, first_name, picture, friends, invitable_friends).
using System;
using System.Collections.Generic;
using System.IO;

namespace Facebook
{
    internal static class FBGraph
    {
        public static string Answer(string query, Dictionary<string, object> settings, out string error)
        {
            error = null;
            string path = query, queryString = string.Empty;
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                queryString = query.Substring(q + 1);
            }
            List<string> parts = new List<string>(path.Trim('/').Split('/'));
            if (parts.Count > 0 && parts[0].StartsWith("v") && parts[0].Contains("."))
                parts.RemoveAt(0);
            string id = parts.Count > 0 ? parts[0] : string.Empty;
            bool isMe = id == "me" || id == FB.UserId;
            Dictionary<string, object> person = isMe ? FB.User() : FindFriend(settings, id);
            // Only a bare id or id/picture is served. The Graph API also accepts edges such as
            // /me/friends, which give error 803 here.
            if (person == null || parts.Count > 2 || (parts.Count == 2 && parts[1] != "picture"))
            {
                error = "(#803) Some of the aliases you requested do not exist: " + path;
                return MiniJSON.Json.Serialize(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error }, { "code", 803 } } } });
            }
            if (parts.Count == 2)
                return MiniJSON.Json.Serialize(Picture(person));

            string fields = "id,name";
            foreach (string pair in queryString.Split('&'))
                if (pair.StartsWith("fields="))
                    fields = Uri.UnescapeDataString(pair.Substring(7));
            return MiniJSON.Json.Serialize(Fields(settings, person, isMe, fields));
        }

        static Dictionary<string, object> Fields(Dictionary<string, object> settings, Dictionary<string, object> person, bool isMe, string fields)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (string spec in SplitTopLevel(fields))
            {
                int end = spec.IndexOfAny(new[] { '.', '(' });
                string name = end < 0 ? spec : spec.Substring(0, end);
                if (name == "picture")
                    result[name] = Picture(person);
                else if (isMe && (name == "friends" || name == "invitable_friends"))
                {
                    string inner = Inner(spec, ".fields(") ?? "id,name";
                    string limit = Inner(spec, ".limit(");
                    List<object> data = new List<object>();
                    foreach (Dictionary<string, object> friend in Friends(settings, name == "friends"))
                    {
                        if (limit != null && data.Count >= int.Parse(limit))
                            break;
                        Dictionary<string, object> entry = Fields(settings, friend, false, inner);
                        if (name == "invitable_friends" && entry.ContainsKey("id"))
                            entry["id"] = FB.Str(friend, "invite_token");
                        data.Add(entry);
                    }
                    // Unlike the Graph API's list answers, no paging object comes with the data.
                    result[name] = new Dictionary<string, object> { { "data", data } };
                }
                else if (person.ContainsKey(name) && name != "access_token" && name != "installed" && name != "invite_token")
                    result[name] = person[name];
            }
            return result;
        }

        static Dictionary<string, object> Picture(Dictionary<string, object> person)
        {
            string file = FB.Str(person, "picture");
            // The picture URL is a local file URI, not an image address served by Facebook.
            string url = string.IsNullOrEmpty(file) ? string.Empty : new Uri(Path.Combine(AppContext.BaseDirectory, file)).AbsoluteUri;
            return new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", url }, { "is_silhouette", string.IsNullOrEmpty(file) } } } };
        }

        // Friends who use the app ("installed": true) or friends to invite.
        public static List<Dictionary<string, object>> Friends(Dictionary<string, object> settings, bool installed)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            object all;
            if (settings != null && settings.TryGetValue("friends", out all) && all is List<object>)
                foreach (object one in (List<object>)all)
                {
                    Dictionary<string, object> friend = one as Dictionary<string, object>;
                    if (friend != null && (FB.Str(friend, "installed") == "True") == installed)
                        list.Add(friend);
                }
            return list;
        }

        // A friend by user id or by invite token.
        public static Dictionary<string, object> FindFriend(Dictionary<string, object> settings, string idOrToken)
        {
            foreach (bool installed in new[] { true, false })
                foreach (Dictionary<string, object> friend in Friends(settings, installed))
                    if (FB.Str(friend, "id") == idOrToken || FB.Str(friend, "invite_token") == idOrToken)
                        return friend;
            return null;
        }

        static string Inner(string spec, string opener)
        {
            int start = spec.IndexOf(opener);
            if (start < 0)
                return null;
            start += opener.Length;
            int depth = 1;
            for (int i = start; i < spec.Length; i++)
            {
                if (spec[i] == '(') depth++;
                else if (spec[i] == ')' && --depth == 0) return spec.Substring(start, i - start);
            }
            return spec.Substring(start);
        }

        static List<string> SplitTopLevel(string fields)
        {
            List<string> list = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= fields.Length; i++)
            {
                if (i == fields.Length || (fields[i] == ',' && depth == 0))
                {
                    if (i > start)
                        list.Add(fields.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (fields[i] == '(') depth++;
                else if (fields[i] == ')') depth--;
            }
            return list;
        }
    }
}
