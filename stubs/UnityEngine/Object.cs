// Stand-in for the Unity engine (UnityEngine): UnityEngine.Object, the base of engine objects; == null is true once destroyed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal bool m_Destroyed;
		readonly int m_Id = System.Threading.Interlocked.Increment(ref s_NextId);
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other)
		{
			if (other == null) return m_Destroyed;
			Object o = other as Object;
			return (object)o != null && this == o;
		}
		public override int GetHashCode() { return m_Id; }

		public static Object Instantiate(Object original) { return ObjectCloner.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return ObjectCloner.Clone(original, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineLoop.FindObjects(type, false)) return o;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type) { return EngineLoop.FindObjects(type, false).ToArray(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return EngineLoop.FindObjects(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
	}
}
