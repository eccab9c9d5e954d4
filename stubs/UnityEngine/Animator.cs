// Stand-in for the Unity engine (UnityEngine): Animator keeps the parameters and the played state of each layer that code sets; nothing is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_Name, m_FullPath;

		public int nameHash { get { return m_FullPath; } }
		// No state has a motion here; Unity gives such a state a length of 1 second.
		public float length { get { return 1f; } }
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_FullPath; }
		// States played by name carry no tags: there are no animator controller assets here.
		public bool IsTag(string tag) { return false; }
	}

	public class Animator : Behaviour
	{
		class LayerState { public int Name; public int FullPath; }

		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();

		public bool logWarnings { get; set; } = true;
		/// <summary>
		/// This counts layers up to the highest index played, at least one, while Unity takes the
		/// count from the controller.
		/// </summary>
		public int layerCount { get { int n = 1; foreach (int l in m_Layers.Keys) if (l + 1 > n) n = l + 1; return n; } }

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { m_Params[id] = value; }
		public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { m_Params[id] = value; }
		public void SetInteger(string name, int value) { m_Params[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { m_Params[id] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		/// <summary>
		/// A trigger stays set until ResetTrigger because no transition here consumes it, as
		/// Unity's would.
		/// </summary>
		public void SetTrigger(int id) { m_Params[id] = true; }
		public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { object v; return m_Params.TryGetValue(id, out v) && v is bool && (bool)v; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { object v; return m_Params.TryGetValue(id, out v) && v is int ? (int)v : 0; }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			int dot = stateName.LastIndexOf('.');
			string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
			string path = dot >= 0 ? stateName : (layer <= 0 ? "Base Layer." : "Layer" + layer + ".") + stateName;
			SetState(StringToHash(shortName), StringToHash(path), layer);
		}
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		/// <summary>
		/// normalizedTime is ignored. Played by hash, the state's short name and its full path get
		/// the same hash.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { SetState(stateNameHash, stateNameHash, layer); }

		void SetState(int name, int fullPath, int layer)
		{
			if (layer < 0) layer = 0;
			m_Layers[layer] = new LayerState { Name = name, FullPath = fullPath };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState s;
			if (!m_Layers.TryGetValue(layerIndex, out s)) return new AnimatorStateInfo();
			return new AnimatorStateInfo { m_Name = s.Name, m_FullPath = s.FullPath };
		}
		/// <summary>
		/// This is always empty because nothing transitions here. Unity reports the target state
		/// while a transition runs.
		/// </summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
	}
}
