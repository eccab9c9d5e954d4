// Stand-in for the Unity engine (UnityEngine): LayerMask; the built-in layers keep Unity's numbers, other names get layers 8..31 in order of first use.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

		public static int NameToLayer(string layerName)
		{
			lock (s_Names)
			{
				int i = s_Names.IndexOf(layerName);
				if (i >= 0) return i;
				if (string.IsNullOrEmpty(layerName) || s_Names.Count >= 32) return -1;
				s_Names.Add(layerName);
				return s_Names.Count - 1;
			}
		}
	}
}
