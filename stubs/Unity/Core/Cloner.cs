// Stand-in for the Unity engine's Instantiate internals (no Unity API): deep copy of a GameObject tree and its
// components, fields copied by reflection, references into the copied tree re-pointed to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component) source = ((Component)original).m_gameObject;
			if ((object)source == null)
			{
				Object copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> tree = Engine.Subtree(source);
			foreach (GameObject go in tree)
			{
				GameObject copy = new GameObject(go.m_name, true);
				copy.m_activeSelf = go.m_activeSelf;
				copy.tag = go.tag;
				map[go] = copy;
				foreach (Component c in go.m_components)
				{
					Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
					cc.m_gameObject = copy;
					if (c is Transform) copy.AttachTransform((Transform)cc);
					else copy.m_components.Add(cc);
					map[c] = cc;
				}
			}
			foreach (GameObject go in tree)
				foreach (Component c in go.m_components) CopyFields(c, map[c], map);
			GameObject root = (GameObject)map[source];
			root.m_name = source.m_name + "(Clone)";
			Transform rt = root.m_transform;
			rt.m_parent = null;
			if (placed || (object)parent == null)
			{
				rt.localPosition = placed ? position : source.m_transform.position;
				rt.localRotation = placed ? rotation : source.m_transform.rotation;
			}
			foreach (GameObject go in tree) Engine.objects.Add((GameObject)map[go]);
			if ((object)parent != null) rt.SetParent(parent, placed);
			else Engine.SyncTree(root);
			return (Object)map[original];
		}

		// Copies every field the type chain declares below Object; engine state is set afresh. Delegates and
		// UnityEvents keep the new object's own (runtime listeners are not copied, as in Unity).
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			// This stub copies every declared field, private and unserialized ones too. Unity's
			// Instantiate copies only serialized fields and leaves the rest at their defaults.
			for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.DeclaringType == typeof(Component)) continue;
					if (f.DeclaringType == typeof(MonoBehaviour)) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
					object v = f.GetValue(from);
					f.SetValue(to, f.FieldType.IsValueType ? v : Map(v, map));
				}
			((Object)to).m_destroyed = false;
		}

		static object Map(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v is Delegate || v is Type) return v;
			object done;
			if (map.TryGetValue(v, out done)) return done;
			if (v is Object) return v;
			Type t = v.GetType();
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				map[v] = a;
				for (int i = 0; i < a.Length; i++) a.SetValue(Map(a.GetValue(i), map), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				map[v] = list;
				foreach (object o in (IList)v) list.Add(Map(o, map));
				return list;
			}
			// Here a reference to a class that is neither [Serializable] nor from UnityEngine is
			// shared with the copy. In Unity such a field is not copied.
			if (!(t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("UnityEngine")) || t.IsValueType || (t.Namespace ?? "").StartsWith("System")) return v;
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			map[v] = copy;
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(Fields)) f.SetValue(copy, Map(f.GetValue(v), map));
			return copy;
		}
	}
}
