/*
 * Converts between objects and text: objects go out as JSON through MiniJSON, and JSON comes back
 * as one object or a list of objects, each filled by Util.toObject. XML strings are read into a
 * type with XmlSerializer. The JSON readers report success as a bool and hand the result back
 * through a ref parameter; they log any exception and return false. The CreateObject overloads
 * take dictionaries that are already parsed and copy values into public fields with matching
 * names, converting each value with Convert.ChangeType and skipping any key that fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;
using UnityEngine;

using MiniJSON;

public class DataUtility
{
	public static string SerializeObject(object ob)
	{
		return Json.Serialize (ob);
	}
	
	/// <summary>
	/// Parses the JSON and picks a result by its top-level shape. An array becomes a List&lt;T&gt;
	/// with one new T per dictionary element; other elements are dropped. An object becomes a
	/// single T. Any other top-level value, such as a bare number or string, returns false. Callers
	/// must check which of the two shapes came back in refObj.
	/// </summary>
	public static bool DeserializeObject<T>(string encodingString, ref object refObj) where T : class, new()
	{
		try {
			System.Object wrapObj = Json.Deserialize(encodingString);
			if(wrapObj is IList) {
				List<T> objList = new List<T>();
				T obj;
				foreach(object jsonObjData in (wrapObj as IList)) {
					if(jsonObjData is Dictionary<string, object>) {
						obj = new T();
						obj = Util.toObject<T>(obj, jsonObjData as Dictionary<string,object>);
						objList.Add(obj);
					}
				}
				refObj = objList;
			} else if(wrapObj is Dictionary<string, object>) {
				refObj = Util.toObject(new T(), wrapObj as Dictionary<string,object>);
			} else {
				return false;
			}
			return true;
		} catch (Exception e) {
			Debug.LogError(string.Format("JSONDeserializeObject error!(type = {0})\n{1}\n{2}\n", typeof(T).ToString(), e.Message, e.StackTrace));
			return false;
		}
	}
	
	/// <summary>
	/// Works like the generic version, but for a type known only at run time. It returns false up
	/// front when the type has no public parameterless constructor, because
	/// Activator.CreateInstance needs one. Arrays come back as List&lt;object&gt;, not as a typed
	/// list.
	/// </summary>
	public static bool DeserializeObject(Type targetType, string encodingString, ref object refObj)
	{
		try {
			System.Object wrapObj = Json.Deserialize(encodingString);
			if(targetType.GetConstructor(Type.EmptyTypes) == null) {
				return false;
			}
			if(wrapObj is IList) {
				List<object> objList = new List<object>();
				object obj;
				foreach(object jsonObjData in (wrapObj as IList)) {
					if(jsonObjData is Dictionary<string, object>) {
						obj = Activator.CreateInstance(targetType);
						obj = Util.toObject(obj, jsonObjData as Dictionary<string,object>);
						objList.Add(obj);
					}
				}
				refObj = objList;
			} else if(wrapObj is Dictionary<string, object>) {
				object obj = Activator.CreateInstance(targetType);
				refObj = Util.toObject(obj, wrapObj as Dictionary<string,object>);
			} else {
				return false;
			}
			return true;
		} catch (Exception e) {
			Debug.LogError(string.Format("JSONDeserializeObject error!(type = {0})\n{1}\n{2}\n", targetType != null ? targetType.ToString() : "null", e.Message, e.StackTrace));
			return false;
		}  
	}
	
	/// <summary>
	/// Despite the shared name, this overload reads XML, not JSON.
	/// </summary>
	public static T DeserializeObject<T>( string pXmlizedString )
	{
		return XMLDeserializeObject<T>(pXmlizedString);
	}
	
	// 解構資料，此函數適用於 XML 複雜物件類別
	private static T XMLDeserializeObject<T>( string pXmlizedString )
	{
		// An empty string returns default(T) without logging. A null string passes this check and
		// makes GetBytes throw inside the try, so it is logged and also returns default(T).
		if (pXmlizedString == string.Empty) {
			return default(T);
		}
		
		float beginTime = Time.realtimeSinceStartup;
		try {
			XmlReaderSettings settings = new XmlReaderSettings();
			// With character checking off, the reader accepts characters outside the XML character
			// ranges. With no resolver, external references such as DTDs are not fetched.
			settings.CheckCharacters = false;
			settings.XmlResolver = null;
			using (MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString))) {
				using (XmlReader reader = XmlReader.Create(memoryStream, settings)) {
					XmlSerializer xs = new XmlSerializer(typeof( T ));
					return ( T )xs.Deserialize( reader );
				}
			}
		} catch (System.Exception e) {
			Debug.LogError(String.Format("XMLDeserializeObject<{0}>() Error!\n{1}\n{2}", typeof(T).ToString(), e.Message, e.StackTrace));
			return default(T);
		} finally {
			pXmlizedString = null;
			// The timing runs in finally, so it covers both success and failure. Only parses
			// longer than one second are logged; for example, 0.0 s to 1.25 s gives 1250 ms and
			// produces a log line.
			float endTime = Time.realtimeSinceStartup;
			float deltaTime = (endTime-beginTime)*1000.0f; // 毫秒記
			if(deltaTime > 1000) {
				Debug.Log(string.Format("XMLDeserializeObject<{0}> 花費時間 {1} ms", typeof(T).ToString(),deltaTime));
			}
		}
	}
	
	// string 型態轉 utf8 Byte 陣列
	public static byte[] StringToUTF8ByteArray( string pXmlString )
	{
		UTF8Encoding encoding = new UTF8Encoding();
		byte[] byteArray = encoding.GetBytes( pXmlString );
		return byteArray;
	}
	
	/// <summary>
	/// Keeps only the dictionary entries from a list of mixed JSON values. It returns null for null
	/// input and an empty list when no entry is a dictionary.
	/// </summary>
	public static List<T> CreateObject<T>(List<object> data)where T:new()
	{
		if (data == null) {
			return null;
		}
		T temp;
		List<T> objList = new List<T>();
		foreach (object obj in data) {
			if (obj is Dictionary<string, object>) {
				temp = CreateObject<T>(obj as Dictionary<string, object>);
				if(temp != null){
					objList.Add(temp);
				}
			}
		}
		return objList;
	}
	
	public static List<T> CreateObject<T>(List<Dictionary<string, object>> data)where T:new()
	{
		if (data == null) {
			return null;
		}
		T temp;
		List<T> objList = new List<T>();
		foreach (Dictionary<string, object> obj in data) {
				// The null check filters out results only for reference types; a value-type T is
				// always added.
				temp = CreateObject<T>(obj);
			if (temp != null) {
				objList.Add (temp);
			}
		}
		return objList;
	}
	
	/// <summary>
	/// For a value type, default(T) is already usable, so it is kept; for a reference type, default
	/// is null, so a new T is made. The object is boxed once, so that SetValue on a struct writes
	/// into the same box that is unboxed at the end. Because of the Static flag, static fields
	/// named in the data are set as well.
	/// </summary>
	public static T CreateObject<T>(Dictionary<string, object> data)where T:new()
	{
		if (data == null) {
			return default(T);
		}
		T obj = default(T);
		if (obj != null) {
			obj = default(T);
		} else {
			obj = new T();
		}
		Type t = typeof(T);
		object boxed = obj;
		foreach (KeyValuePair<string, object> item in data) {
			System.Reflection.FieldInfo field = t.GetField(item.Key, System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.Static
					| System.Reflection.BindingFlags.Instance);
			try {
				if(field != null) {
					// Keys with no matching public field are ignored. Values that
					// Convert.ChangeType cannot convert, such as a nested dictionary or "abc" for
					// an int field, are skipped without logging.
					field.SetValue(boxed, Convert.ChangeType(item.Value ,field.FieldType));
				}
			} catch {
				continue;
			}
		}
		return (T)boxed;
	}
}
