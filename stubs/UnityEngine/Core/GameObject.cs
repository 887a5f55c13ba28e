// Stand-in for UnityEngine's GameObject (the Unity engine cannot run here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			Add(typeof(Transform), false);
			Engine.objects.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		GameObject(bool bare)
		{
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
		/// in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (value == active)
				return;
			bool was = activeInHierarchy;
			active = value;
			ActiveChanged(was);
		}

		// Runs Awake/OnEnable or OnDisable down the hierarchy when activeInHierarchy changed.
		internal void ActiveChanged(bool was)
		{
			if (activeInHierarchy == was)
				return;
			Walk(was);
		}

		void Walk(bool was)
		{
			foreach (Component c in components.ToArray())
				if (c is Behaviour b)
					b.ActiveChanged(!was);
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.active)
					child.gameObject.Walk(was);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Add(componentType, true);
		}

		Component Add(Type type, bool awake)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (c is Transform t && components.Count > 0)
			{
				t.Replace(transform);
				return components[0] = t;
			}
			components.Add(c);
			if (awake && c is Behaviour b && activeInHierarchy)
				b.ActiveChanged(true);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			return components.Find(type.IsInstanceOfType);
		}

		public T GetComponentInChildren<T>()
		{
			List<T> list = Collect(false, new List<T>());
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Collect(includeInactive, new List<T>()).ToArray();
		}

		List<T> Collect<T>(bool includeInactive, List<T> list)
		{
			if (!includeInactive && !activeInHierarchy)
				return list;
			foreach (Component c in components)
				if (c is T t)
					list.Add(t);
			foreach (Transform child in transform.children)
				child.gameObject.Collect(includeInactive, list);
			return list;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c && c != null)
					return c;
			return default(T);
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.objects)
				if (go.activeInHierarchy && go.Matches(path, name.StartsWith("/")))
					return go;
			return null;
		}

		bool Matches(string[] path, bool rooted)
		{
			Transform t = transform;
			for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != path[i])
					return false;
			return !rooted || t == null;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.DestroyNow();
			for (int i = components.Count - 1; i > 0; i--)
				components[i].Remove();
			base.DestroyNow();
			transform.SetParent(null, false);
			transform.destroyed = true;
			Engine.objects.Remove(this);
		}

		internal override Object Clone(Transform parent, Vector3? position = null, Quaternion? rotation = null)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Copy(this, map);
			copy.name = name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c)
					c.CopyTo((Component)pair.Value, map);
			copy.transform.SetParent(parent, false);
			if (parent == null)
			{
				copy.transform.localPosition = position ?? transform.position;
				copy.transform.localRotation = rotation ?? transform.rotation;
			}
			AddTree(copy);
			copy.ActiveChanged(false);
			return copy;
		}

		static GameObject Copy(GameObject from, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(true) { name = from.name, layer = from.layer, tag = from.tag, active = from.active };
			map[from] = go;
			foreach (Component c in from.components)
			{
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in from.transform.children)
				Copy(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static void AddTree(GameObject go)
		{
			Engine.objects.Add(go);
			foreach (Transform child in go.transform.children)
				AddTree(child.gameObject);
		}
	}
}
