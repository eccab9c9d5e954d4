// Stand-in for the Unity engine (UnityEngine): Animator keeps the parameters and played states that code sets; a state's normalized time runs at 1 per second times speed.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int m_Name, m_FullPath, m_Tag;
		internal float m_NormalizedTime, m_Length;

		public int nameHash { get { return m_FullPath; } }
		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_Name; } }
		public int tagHash { get { return m_Tag; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public bool loop { get { return false; } }
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_FullPath; }
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
	}

	public class Animator : Behaviour
	{
		class LayerState { public int Name; public int FullPath; public float StartNorm; public float StartTime; }

		readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();

		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public bool logWarnings { get; set; } = true;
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
		public void SetTrigger(int id) { m_Params[id] = true; }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_Params[id] = false; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { object v; return m_Params.TryGetValue(id, out v) && v is bool && (bool)v; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { object v; return m_Params.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { object v; return m_Params.TryGetValue(id, out v) && v is int ? (int)v : 0; }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			int dot = stateName.LastIndexOf('.');
			string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
			string path = dot >= 0 ? stateName : (layer <= 0 ? "Base Layer." : "Layer" + layer + ".") + stateName;
			SetState(StringToHash(shortName), StringToHash(path), layer, normalizedTime);
		}
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { SetState(stateNameHash, stateNameHash, layer, normalizedTime); }

		void SetState(int name, int fullPath, int layer, float normalizedTime)
		{
			if (layer < 0) layer = 0;
			LayerState s;
			if (!m_Layers.TryGetValue(layer, out s)) m_Layers[layer] = s = new LayerState();
			bool same = s.Name == name;
			s.Name = name;
			s.FullPath = fullPath;
			if (!float.IsNegativeInfinity(normalizedTime) || !same)
			{
				s.StartNorm = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
				s.StartTime = Time.time;
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState s;
			if (!m_Layers.TryGetValue(layerIndex, out s)) return new AnimatorStateInfo { m_Length = 1f };
			return new AnimatorStateInfo { m_Name = s.Name, m_FullPath = s.FullPath, m_Length = 1f, m_NormalizedTime = s.StartNorm + (Time.time - s.StartTime) * speed };
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
	}
}
