// Stand-in for the Unity engine (UnityEngine): Resources, read from <app folder>/Resources; missing prefabs and art give blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] s_TextExts = { ".json", ".txt", ".xml", ".bytes", ".csv" };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
			Object asset = FromFile(Path.Combine(Root, path), systemTypeInstance) ?? Placeholder(Path.GetFileName(path), systemTypeInstance);
			if (asset != null) s_Cache[key] = asset;
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> result = new List<Object>();
			string dir = Path.Combine(Root, path);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					Object o = FromFile(Path.Combine(dir, Path.GetFileNameWithoutExtension(file)), systemTypeInstance);
					if (o != null) result.Add(o);
				}
			}
			else
			{
				Object o = FromFile(dir, systemTypeInstance);
				if (o != null) result.Add(o);
			}
			return result.ToArray();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			ResourceRequest r = new ResourceRequest();
			// The asset is loaded at once and the request is already done when returned, whereas
			// Unity's request completes over later frames.
			r.m_Asset = Load(path);
			r.m_Done = true;
			return r;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Only cache entries whose object compares equal to null are dropped, and every other
			// cached asset stays loaded, whereas Unity unloads each asset that nothing references.
			foreach (string key in new List<string>(s_Cache.Keys))
				if (s_Cache[key] == null) s_Cache.Remove(key);
			return new AsyncOperation { m_Done = true };
		}

		internal static void ResetCache() { s_Cache.Clear(); }

		// Reads <pathWithoutExtension>.<ext> as an asset of the asked type, or null when no such file is there.
		internal static Object FromFile(string pathNoExt, Type type)
		{
			string name = Path.GetFileName(pathNoExt);
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in s_TextExts)
				{
					string file = Existing(pathNoExt + ext);
					if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
				}
			}
			string png = Existing(pathNoExt + ".png");
			return png == null ? null : Asset(name, File.ReadAllBytes(png), type);
		}

		// Resource paths ignore letter case, as in Unity.
		static string Existing(string path)
		{
			if (File.Exists(path)) return path;
			string rel = Path.GetRelativePath(Root, path);
			if (rel.StartsWith("..")) return null;
			string cur = Root;
			foreach (string part in rel.Split(Path.DirectorySeparatorChar))
			{
				if (!Directory.Exists(cur)) return null;
				string next = null;
				foreach (string e in Directory.EnumerateFileSystemEntries(cur))
					if (string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) { next = e; break; }
				if (next == null) return null;
				cur = next;
			}
			return File.Exists(cur) ? cur : null;
		}

		// An asset built from bytes: an image as Texture2D or Sprite, anything else as TextAsset.
		internal static Object Asset(string name, byte[] bytes, Type type)
		{
			Texture2D tex = Texture2D.FromPng(bytes);
			if (tex == null) return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(bytes) { name = name } : null;
			tex.name = name;
			if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			return type.IsAssignableFrom(typeof(Texture2D)) ? tex : null;
		}

		// A blank stand-in for a prefab or piece of art that is not on disk; a missing text gives null.
		internal static Object Placeholder(string name, Type type)
		{
			if (type == typeof(TextAsset)) return null;
			Object o;
			if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(1, 1);
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else if (type == typeof(GameObject) || type == typeof(Object)) o = new GameObject(name, false);
			else if (typeof(Component).IsAssignableFrom(type)) o = new GameObject(name, false).AddComponent(type, false);
			else return null;
			o.name = name;
			return o;
		}
	}
}
