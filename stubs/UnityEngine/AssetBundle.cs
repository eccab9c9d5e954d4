// Stand-in for the Unity engine (UnityEngine): AssetBundle; a bundle file here is a zip archive whose entries are the assets (first entry is the main asset).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly List<Object> m_Assets = new List<Object>();

		public Object mainAsset { get { return m_Assets.Count > 0 ? m_Assets[0] : null; } }

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			AssetBundle ab = new AssetBundle();
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						MemoryStream ms = new MemoryStream();
						using (Stream s = e.Open()) s.CopyTo(ms);
						string name = Path.GetFileNameWithoutExtension(e.Name);
						// A .prefab entry's bytes are not passed on, only its name; Unity loads a
						// bundled prefab with its saved content.
						Object asset = e.Name.EndsWith(".prefab") ? Resources.Placeholder(name, typeof(GameObject)) : Resources.Asset(name, ms.ToArray(), typeof(Object));
						ab.m_Assets.Add(asset);
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("AssetBundle: the data is not a bundle (zip archive)");
				return null;
			}
			return ab;
		}

		public Object[] LoadAllAssets() { return m_Assets.ToArray(); }
		public Object[] LoadAllAssets(Type type) { return m_Assets.FindAll(a => type.IsInstanceOfType(a)).ToArray(); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object a in m_Assets) a.m_Destroyed = true;
			m_Assets.Clear();
			m_Destroyed = true;
		}
	}
}
