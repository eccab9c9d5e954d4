// Stand-in for the Unity engine (UnityEngine): EngineLoop, the player's frame loop (not Unity API; used by the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static List<GameObject> s_Objects = new List<GameObject>();
		static List<Coroutine> s_Coroutines = new List<Coroutine>();
		static List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static List<LevelRequest> s_LevelRequests = new List<LevelRequest>();
		static Dictionary<string, MethodInfo[]> s_Methods = new Dictionary<string, MethodInfo[]>();
		static float s_FixedAccum;
		static bool s_InEndOfFrame;

		class InvokeEntry { public MonoBehaviour Owner; public string Name; public float Time; }
		class LevelRequest { public string Name; public bool Additive; public AsyncOperation Op; }

		public static bool QuitRequested { get; set; }

		public static void Reset()
		{
			for (int pass = 0; pass < 10 && s_Objects.Count > 0; pass++)
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.m_Parent == null) DestroyNow(go);
			foreach (GameObject go in s_Objects.ToArray()) go.m_Destroyed = true;
			s_Objects.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_DestroyQueue.Clear();
			s_LevelRequests.Clear();
			s_FixedAccum = 0f;
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			GUILayout.s_Pending = null;
			Resources.ResetCache();
			Screen.SetResolution(1280, 720, true);
			PlayerPrefs.ResetMemory();
			Application.ResetLevel();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames = 1000)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Frame();
				Thread.Sleep(5);
			}
			return done();
		}

		// Presses a key (or KeyCode.Mouse0.. for a mouse button) during the next frame; it is released the frame after.
		public static void PressKey(KeyCode key) { Input.Press(key); }

		// Clicks the OnGUI button with this text during the next frame.
		public static void ClickGUIButton(string text) { GUILayout.s_Pending = text; }

		public static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			foreach (MonoBehaviour b in Behaviours()) if (Live(b) && !b.m_Started) StartBehaviour(b);
			s_FixedAccum += Time.deltaTime;
			while (Time.fixedDeltaTime > 0f && s_FixedAccum >= Time.fixedDeltaTime - 1e-6f)
			{
				s_FixedAccum -= Time.fixedDeltaTime;
				Time.s_InFixed = true;
				foreach (MonoBehaviour b in Behaviours()) if (Live(b) && b.m_Started) Call(b, "FixedUpdate");
				foreach (Rigidbody2D rb in FindObjects(typeof(Rigidbody2D), false)) rb.Step(Time.fixedDeltaTime);
				Time.s_InFixed = false;
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (!Live(b)) continue;
				if (!b.m_Started) StartBehaviour(b);
				Call(b, "Update");
			}
			RunCoroutines(ReadyInUpdate);
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e) || Time.time < e.Time) continue;
				if (e.Owner == null) { s_Invokes.Remove(e); continue; }
				s_Invokes.Remove(e);
				CallMethod(e.Owner, e.Name, null, false);
			}
			foreach (MonoBehaviour b in Behaviours()) if (Live(b) && b.m_Started) Call(b, "LateUpdate");
			GUILayout.s_Clicked = GUILayout.s_Pending;
			GUILayout.s_Pending = null;
			// Unity calls OnGUI several times a frame, once per GUI event such as layout and
			// repaint; this loop calls it once, and GUILayout.Button is true only in that pass.
			foreach (MonoBehaviour b in Behaviours()) if (Live(b) && b.m_Started) Call(b, "OnGUI");
			GUILayout.s_Clicked = null;
			s_InEndOfFrame = true;
			RunCoroutines(c => c.m_Wait is WaitForEndOfFrame && (c.m_WaitFrame < Time.frameCount || !c.m_WaitInEnd));
			s_InEndOfFrame = false;
			foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
			{
				if (Time.time + 1e-6f < d.Value) continue;
				s_DestroyQueue.Remove(d);
				DestroyNow(d.Key);
			}
			foreach (LevelRequest r in s_LevelRequests.ToArray())
			{
				s_LevelRequests.Remove(r);
				LoadLevelNow(r);
			}
		}

		static bool Live(MonoBehaviour b) { return !b.m_Destroyed && b.isActiveAndEnabled; }

		static void StartBehaviour(MonoBehaviour b)
		{
			b.m_Started = true;
			Call(b, "Start");
		}

		static bool ReadyInUpdate(Coroutine c)
		{
			object w = c.m_Wait;
			if (c.m_WaitFrame >= Time.frameCount && !(w is Coroutine)) return false;
			if (w is WaitForSeconds) return Time.time + 1e-5f >= c.m_WaitUntil;
			if (w is WaitForEndOfFrame) return false;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}

		// ---- objects ----
		internal static void Register(GameObject go) { s_Objects.Add(go); }
		internal static List<GameObject> Objects() { return new List<GameObject>(s_Objects); }

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_Objects.ToArray())
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> r = new List<Object>();
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c)) r.Add(c);
				}
			}
			return r;
		}

		internal static void RefreshTree(GameObject go)
		{
			if (!go.m_InScene) return;
			foreach (Component c in go.m_Components.ToArray()) RefreshBehaviour(c as Behaviour);
			foreach (Transform child in go.transform.m_Children.ToArray()) RefreshTree(child.gameObject);
		}

		internal static void RefreshBehaviour(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b == null || b.m_Destroyed || !b.gameObject.m_InScene) return;
			bool active = b.gameObject.activeInHierarchy;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Call(b, "Awake");
				if (b.m_Destroyed) return;
			}
			bool should = active && b.enabled && !b.m_Destroyed;
			if (should && !b.m_EnableSent)
			{
				b.m_EnableSent = true;
				Call(b, "OnEnable");
			}
			else if (!should && b.m_EnableSent)
			{
				b.m_EnableSent = false;
				Call(b, "OnDisable");
			}
			if (!active) StopCoroutines(b, c => true);
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				go.transform.m_Parent = null;
				go.transform.m_Destroyed = true;
				go.m_Destroyed = true;
				s_Objects.Remove(go);
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { if (!comp.gameObject.m_Destroyed) Debug.LogError("Destroying the transform component is not allowed."); return; }
			MonoBehaviour b = comp as MonoBehaviour;
			if (b != null)
			{
				if (b.m_EnableSent) { b.m_EnableSent = false; Call(b, "OnDisable"); }
				if (b.m_Awoken) Call(b, "OnDestroy");
				StopCoroutines(b, c => true);
				CancelInvokes(b);
			}
			obj.m_Destroyed = true;
			if ((object)comp != null && (object)comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
		}

		// ---- levels ----
		internal static void RequestLevel(string name, bool additive, AsyncOperation op)
		{
			s_LevelRequests.Add(new LevelRequest { Name = name, Additive = additive, Op = op });
		}

		static void LoadLevelNow(LevelRequest r)
		{
			if (!r.Additive)
			{
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go);
				foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
					if (d.Key.m_Destroyed) s_DestroyQueue.Remove(d);
			}
			int index = Application.SetLoadedLevel(r.Name);
			if (r.Op != null) r.Op.m_Done = true;
			SendToAll("OnLevelWasLoaded", index);
		}

		internal static void SendToAll(string methodName, object arg)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (!b.m_Destroyed && b.gameObject.activeInHierarchy) CallMethod(b, methodName, arg, arg != null);
		}

		// ---- messages ----
		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo[] found;
			if (s_Methods.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						list.Add(m);
			}
			found = list.ToArray();
			s_Methods[key] = found;
			return found;
		}

		static void Call(MonoBehaviour b, string name) { CallMethod(b, name, null, false); }

		internal static bool SendToObject(GameObject go, string methodName, object value)
		{
			bool found = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.m_Destroyed || Methods(b.GetType(), methodName).Length == 0) continue;
				found = true;
				CallMethod(b, methodName, value, true);
			}
			return found;
		}

		// Calls a method by name on any access level; returns its result. A returned IEnumerator runs as a coroutine.
		internal static object CallMethod(MonoBehaviour b, string name, object arg, bool hasArg)
		{
			MethodInfo[] ms = Methods(b.GetType(), name);
			MethodInfo chosen = null;
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { chosen = m; break; }
				if (ps.Length == 0 && chosen == null) chosen = m;
			}
			if (chosen == null)
			{
				foreach (MethodInfo m in ms) if (m.GetParameters().Length == 1) chosen = m;
				if (chosen == null) return null;
			}
			object[] args = null;
			if (chosen.GetParameters().Length == 1)
			{
				Type pt = chosen.GetParameters()[0].ParameterType;
				args = new object[] { arg != null && pt.IsInstanceOfType(arg) ? arg : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			object result;
			try { result = chosen.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			if (result is IEnumerator) return StartCoroutine(b, (IEnumerator)result);
			return result;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (c.m_Done) return;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.m_Stack.Push((IEnumerator)y); continue; }
				if (y is Coroutine && ((Coroutine)y).m_Done) continue;
				c.m_Wait = y;
				c.m_WaitFrame = Time.frameCount;
				c.m_WaitInEnd = s_InEndOfFrame;
				if (y is WaitForSeconds) c.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}

		static void RunCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done) continue;
				if (c.m_Owner == null) { Finish(c); continue; }
				if (ready(c)) Step(c);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (ReferenceEquals(c.m_Owner, owner) && match(c)) Finish(c);
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string name, float time)
		{
			s_Invokes.Add(new InvokeEntry { Owner = owner, Name = name, Time = Time.time + time });
		}
		internal static void CancelInvokes(MonoBehaviour owner)
		{
			s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner));
		}
	}
}
