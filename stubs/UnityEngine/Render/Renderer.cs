// Stand-in for UnityEngine's Renderer family (the Unity engine cannot run here); nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		private Material[] m_materials = new Material[0];
		[System.NonSerialized]
		private bool m_copied;

		// The first read gives this renderer its own copy, as in Unity.
		public Material material
		{
			get
			{
				if (!m_copied && m_materials.Length > 0 && m_materials[0] != null)
					m_materials[0] = new Material(m_materials[0]);
				m_copied = true;
				return m_materials.Length > 0 ? m_materials[0] : null;
			}
			set { materials = new Material[] { value }; }
		}

		public Material[] materials
		{
			// Write-only here, unlike Unity, where reading materials also gives the renderer its
			// own copies.
			set
			{
				m_materials = value;
				m_copied = false;
			}
		}

		public Bounds bounds
		{
			get
			{
				return LocalBounds().TransformedBy(transform.localToWorldMatrix);
			}
		}

		protected virtual Bounds LocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);
		public Vector2 size;

		protected override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : new Bounds();
		}
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_positions = new Vector3[0];
		public bool useWorldSpace = true;
		public float startWidth = 1f;
		public float endWidth = 1f;

		public int positionCount
		{
			get { return m_positions.Length; }
			set { System.Array.Resize(ref m_positions, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			m_positions[index] = position;
		}
	}
}
