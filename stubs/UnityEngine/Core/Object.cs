// Stand-in for UnityEngine's Object and attributes (the Unity engine cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID()
		{
			return id;
		}

		public static void Destroy(Object obj, float t = 0)
		{
			if (obj)
				Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
				obj.DestroyNow();
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			// A null original throws NullReferenceException here, while Unity throws an
			// ArgumentException naming the null object.
			return (T)original.Clone(null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)original.Clone(parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)original.Clone(null, position, rotation);
		}

		internal virtual Object Clone(Transform parent, Vector3? position = null, Quaternion? rotation = null)
		{
			Object copy = (Object)MemberwiseClone();
			copy.id = ++lastId;
			copy.name = name + "(Clone)";
			return copy;
		}

		// Copies the fields Unity would serialize, pointing references inside the copied hierarchy at the copy.
		// Engine types keep every field; the project's own types only those Unity serializes.
		internal static void CopyFields(object from, object to, Type upTo, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != upTo; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (t.Assembly == typeof(Object).Assembly || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType)))
						f.SetValue(to, Remap(f.GetValue(from), map));
		}

		// Unity serializes plain values, engine objects, [Serializable] classes, and arrays and lists of them, not dictionaries or delegates.
		static bool Serializable(Type t)
		{
			if (t.IsArray)
				return Serializable(t.GetElementType());
			if (t.IsGenericType)
				return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o)
				return o != null && map.TryGetValue(o, out Object c) ? c : v;
			if (v is Array a && a.Rank == 1)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l)
					copy.Add(Remap(e, map));
				return copy;
			}
			return v;
		}

		public static implicit operator bool(Object o)
		{
			return !(o is null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}
}
