/*
 * Fills objects from MiniJSON parse trees and reads a few fixed-shape social profile responses.
 * toObject walks the target's public properties and then its public fields. It looks up each name
 * in the dictionary and passes the value through convertObject, which calls toObject again for
 * nested dictionaries and builds typed arrays from lists. A conversion error is logged for that
 * member only, and the remaining members are still set. The other helpers pull keys such as
 * first_name, id and picture.data.url out of parsed responses and build a picture request path.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using WinRT_Extensions;

public class Util {
	/// <summary>
	/// Chooses a conversion by the shape of the value. A value already of type t is returned as is.
	/// For enum targets, strings are parsed case-insensitively and numbers are mapped with
	/// Enum.ToObject. Dictionaries become a new instance of t filled by toObject. Lists need an
	/// array target. Anything else goes through Convert.ChangeType. A null value throws at GetType.
	/// </summary>
	public static object convertObject(object value, Type t) {
		Type originalType = value.GetType();
		
		if (t.Equals(originalType)) {
			return value;
		}
		
		if (WinRT_Extensions.WinRT_Extensions.IsEnum(t)) {
			if (value is string) {
				return Enum.Parse(t, (string)value, true);
			}
			return Enum.ToObject(t, value);
		}

		if (value is Dictionary<string, object>) {
			value = toObject(Activator.CreateInstance(t), value as Dictionary<string, object>);
		} else if (value is List<object>) {
			if (!t.IsArray) {
				throw new InvalidCastException();
			}
			
			List<object> vlist = value as List<object>;
			if (vlist == null) {
				value = null;
			} else {
				// The array is sized to the list; for example, an int[] target with 3 items gives
				// new int[3]. When the element type is a class other than string, dictionary
				// elements are first turned into objects.
				value = Activator.CreateInstance(t, new object[] {vlist.Count});
				Type childType = t.GetElementType();
				
				if (WinRT_Extensions.WinRT_Extensions.IsClass(childType) && !childType.Equals(typeof(string))) {
					List<object> temp = new List<object>();
					foreach (object childValue in vlist) {
						if (childValue is Dictionary<string, object>) {
							temp.Add(toObject(Activator.CreateInstance(childType), childValue as Dictionary<string, object>));
						} else {
							temp.Add(childValue);
						}
					}
					vlist = temp;
				}
				// The SetValue in finally runs even after continue or a failed conversion. A null
				// item fills its slot with an empty string in string arrays and with null
				// otherwise. An element whose type differs from the element type, such as a long
				// for an int[] target, goes through Convert.ChangeType.
				for (int i = 0; i < vlist.Count; i ++) {
					object objResult = null;
					try {
						object val = vlist[i];
						
						if (val == null) {
							if (childType == typeof(string)) {
								objResult = string.Empty;
							} else {
								objResult = null;
							}
							continue;
						}
						
						Type vtype = val.GetType();
						if (childType.Equals(vtype)) {
							objResult = val;
						} else {
							objResult = Convert.ChangeType(val, childType);
						}
					} finally {
						((Array)value).SetValue(objResult, i);
					}
				}
			}
		} else {
			value = Convert.ChangeType(value, t);
		}
		return value;
	}
	/// <summary>
	/// Returns null when dict is null. Otherwise it sets members on the target in place and returns
	/// that same target. Only public members are read, and names are matched through the
	/// dictionary's own comparer. Fields whose JSON value is null are left unchanged.
	/// </summary>
	public static T toObject<T>(T target, Dictionary<string, object> dict)where T : class
	{
		if (dict == null) {
			return default(T);
		}
		Type type = target.GetType();
		PropertyInfo[] properties = type.GetProperties();
		
		foreach (PropertyInfo p in properties) {

			string name = p.Name;

			object value;
			if (dict.TryGetValue(name, out value)) {
				try {
					value = convertObject(value, p.PropertyType);
					p.SetValue(target, value, null);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
		
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo f in fields) {
			
			string name = f.Name;
			
			object value;
			if (dict.TryGetValue(name, out value)) {
				try {
					if (value == null) {
						continue;
					}
					value = convertObject(value, f.FieldType);
					f.SetValue(target, value);
				} catch (Exception e) {
					Debug.LogError(target.GetType());
					Debug.LogError(value);
					Debug.LogError(f.Name);
					Debug.LogError(f.FieldType);
					Debug.LogError(name + " : " + e);
					Debug.LogError(e.StackTrace);
				}
			}
		}
		return target;
	}
	/// <summary>
	/// The entry point for targets created by reflection. T is object here, so member lookup still
	/// relies on target.GetType().
	/// </summary>
	public static object toObject(object target, Dictionary<string, object> dict) {
		return toObject<object>(target, dict);
	}
	
    // Deserializer for picture
	public static string DeserializePictureURLString(string response)
	{
	    return DeserializePictureURLObject(Facebook.MiniJSON.Json.Deserialize(response));
	}
	
	public static string DeserializePictureURLObject(object pictureObj)
	{
	    // Expects the shape { data: { url: ... } } and returns null when url is absent.
	    var picture = (Dictionary<string, object>)((Dictionary<string, object>)pictureObj)["data"];
    	object url = null;
    	if(picture.TryGetValue("url", out url))
    	    return (string)url;
    	    
    	return null;
	}
	
	// Deserialize JSON result when getting user profile (doesn't support loading friends)
	public static Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		// Copies only first_name, name and id, as strings. Missing keys are left out of the result
		// rather than set to null.
		var responseObject = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		
		object first_name, name, id;
		var result = new Dictionary<string, string>();
		if (responseObject.TryGetValue("first_name", out first_name)) {
			result["first_name"] = (string)first_name;
		}
		if (responseObject.TryGetValue("name", out name)) {
			result["name"] = (string)name;
		}
		if (responseObject.TryGetValue("id", out id)) {
			result["id"] = (string)id;
		}
		return result;
	}
	
	// Deserialize friends not in app JSON result
	public static List<object> DeserializeJSONFriendsNotInApp(string response)
	{
	    var responseObject = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object obj = null;
		var friendsList = new List<object>();
		// Returns the list stored under invitable_friends.data, or an empty list when that key is
		// missing.
		if (responseObject.TryGetValue("invitable_friends", out obj)) {
			friendsList = (List<object>)(((Dictionary<string, object>)obj)["data"]);
		}
		
		return friendsList;
	}
	
	// Deserialize friends in app JSON result
	public static List<object> DeserializeJSONFriendsInApp(string response)
	{
	    var responseObject = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object obj = null;
		var friendsList = new List<object>();
		if (responseObject.TryGetValue("friends", out obj)) {
			// Copies friends.data into a new list, so the returned list is separate from the parse
			// tree.
			friendsList.AddRange((List<object>)(((Dictionary<string, object>)obj)["data"]));
		}
		
		return friendsList;
	}
	
	// Get random friend
	public static Dictionary<string, string> RandomFriend(List<object> friends)
	{
		// Random.Range with int arguments excludes its maximum, so the index runs from 0 to
		// Count-1. Each friend must have id, first_name and picture.data.url.
		var dict = (Dictionary<string, object>)friends[UnityEngine.Random.Range(0, friends.Count)];
		
		var newDict = new Dictionary<string, string>();
		newDict["id"] = (string)dict["id"];
		newDict["first_name"] = (string)dict["first_name"];
		
		var weirdPictureDict1 = (Dictionary<string, object>)dict["picture"];
		var weirdPictureDict2 = (Dictionary<string, object>)weirdPictureDict1["data"];
		newDict["image_url"] = (string)weirdPictureDict2["url"];

		return newDict;
	}

	public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
	{
		// Each optional part is appended only when it is given. For example, id 42 with width 50
		// gives /42/picture?g&width=50&redirect=false.
		string url = string.Format("/{0}/picture", facebookID);
		string query = width != null ? "&width=" + width.ToString() : string.Empty;
		query += height != null ? "&height=" + height.ToString() : string.Empty;
		query += type != null ? "&type=" + type : string.Empty;
		query += "&redirect=false";
		
		if (query != string.Empty) {
			url += ("?g" + query);
		}
				
		return url;
	}	
}
