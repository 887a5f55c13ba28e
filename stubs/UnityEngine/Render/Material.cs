// Stand-in for UnityEngine's Shader and Material (the Unity engine cannot run here).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Any name gives a new shader here, while Unity returns null for a shader it cannot
			// find.
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Shader shader;
		private Dictionary<string, object> m_props = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_props = new Dictionary<string, object>(source.m_props);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string name, Color value) { m_props[name] = value; }
		public Color GetColor(string name) { return m_props.TryGetValue(name, out object v) ? (Color)v : new Color(1, 1, 1, 1); }
		public void SetFloat(string name, float value) { m_props[name] = value; }
		public float GetFloat(string name) { return m_props.TryGetValue(name, out object v) ? (float)v : 0; }
		public void SetTexture(string name, Texture value) { m_props[name] = value; }
		public Texture GetTexture(string name) { return m_props.TryGetValue(name, out object v) ? (Texture)v : null; }
	}
}
