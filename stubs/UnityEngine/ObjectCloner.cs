// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does: copies an object tree and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class ObjectCloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null)
			{
				// Cloning anything other than a GameObject or Component here is a shallow
				// member-wise copy, so every field is copied whether serialized or not, and lists
				// and arrays stay shared with the original; Unity copies only serialized fields
				// and gives the copy its own lists.
				Object copy = (Object)CloneMember(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(srcGo, map);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
			root.transform.position = position ?? srcGo.transform.position;
			root.transform.rotation = rotation ?? srcGo.transform.rotation;
			EngineLoop.RefreshTree(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, true);
			map[src] = go;
			map[src.transform] = go.transform;
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_Components)
				if (!(c is Transform)) map[c] = go.AddComponentRaw(c.GetType());
			foreach (Transform child in src.transform.m_Children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cc.transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour) || t == typeof(Component)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == "m_GameObject" || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Assembly == typeof(Object).Assembly;
					if (!serialized || !Serializable(f.FieldType)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Nested collections such as int[][] or List<List<int>> count as serializable and are
			// copied here, though Unity's serializer skips them.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array)
			{
				Array a = (Array)v;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) copy.Add(CopyValue(o, map));
				return copy;
			}
			object clone = CloneMember(v);
			if (!t.IsValueType || t.Namespace != "UnityEngine") CopyFields(v, clone, map);
			return clone;
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object CloneMember(object v) { return s_MemberwiseClone.Invoke(v, null); }
	}
}
