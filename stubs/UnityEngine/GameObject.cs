// Stand-in for the Unity engine (UnityEngine): GameObject, a named, tagged, layered node with components and an active flag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_InScene;
		internal bool m_DontDestroy;
		Transform m_Transform;

		/// <summary>
		/// Unity throws for a tag that is not defined in the project; this stub accepts any string.
		/// </summary>
		public string tag { get; set; }
		/// <summary>
		/// Unity rejects a layer outside 0 to 31 and logs an error; this stub stores any number.
		/// </summary>
		public int layer { get; set; }

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			tag = "Untagged";
			m_InScene = inScene;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (inScene) EngineLoop.Register(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			EngineLoop.RefreshTree(this);
		}

		public Component AddComponent(Type componentType) { return AddComponent(componentType, true); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal Component AddComponent(Type componentType, bool sendMessages)
		{
			if (componentType == typeof(Transform)) return m_Transform;
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				// Unity's RequireComponent can name up to three types; this stub adds only the
				// first.
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0, sendMessages);
			}
			Component c = AddComponentRaw(componentType);
			if (sendMessages && m_InScene) EngineLoop.RefreshBehaviour(c as Behaviour);
			return c;
		}
		internal Component AddComponentRaw(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return m_Components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray(); }

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> result, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c)) { result.Add(c); if (firstOnly) return; }
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.CollectInChildren(type, includeInactive, result, firstOnly);
				if (firstOnly && result.Count > 0) return;
			}
		}
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			CollectInChildren(type, includeInactive, r, true);
			return r.Count > 0 ? r[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> r = new List<Component>();
			CollectInChildren(type, includeInactive, r, false);
			return r.ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = EngineLoop.SendToObject(this, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineLoop.Objects())
			{
				if (go.activeInHierarchy && go.name == name) return go;
			}
			return null;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
