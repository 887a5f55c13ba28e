// Stand-in for UnityEngine's Mesh, CombineInstance and MeshFilter (the Unity engine cannot run here).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];

		public Bounds bounds { get; private set; }

		// Like Unity, the arrays are copied in and out; setting vertices recalculates the bounds.
		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set
			{
				verts = (Vector3[])value.Clone();
				Bounds b = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 v in verts)
					b.Encapsulate(v);
				bounds = b;
			}
		}

		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); subs = new int[] { 0 }; } }

		// Start index in tris of each sub-mesh.
		int[] subs = { 0 };

		public int subMeshCount { get { return subs.Length; } }

		public int[] GetTriangles(int submesh)
		{
			int end = submesh + 1 < subs.Length ? subs[submesh + 1] : tris.Length;
			return tris[subs[submesh]..end];
		}

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
			List<Vector2> t = new List<Vector2>();
			List<int> all = new List<int>(), starts = new List<int>();
			foreach (CombineInstance c in combine)
			{
				starts.Add(all.Count);
				foreach (int i in c.mesh.tris)
					all.Add(i + v.Count);
				foreach (Vector3 p in c.mesh.verts)
					v.Add(c.transform.MultiplyPoint3x4(p));
				foreach (Vector3 d in c.mesh.norms)
					n.Add(c.transform.MultiplyVector(d).normalized);
				t.AddRange(c.mesh.uvs);
			}
			vertices = v.ToArray();
			norms = n.Count == v.Count ? n.ToArray() : new Vector3[0];
			uvs = t.Count == v.Count ? t.ToArray() : new Vector2[0];
			tris = all.ToArray();
			subs = mergeSubMeshes ? new int[] { 0 } : starts.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[System.NonSerialized] bool ownsMesh;

		// The first read gives this filter its own copy of a shared mesh (or a new mesh).
		public Mesh mesh
		{
			get
			{
				if (!ownsMesh)
				{
					sharedMesh = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh();
					ownsMesh = true;
				}
				return sharedMesh;
			}
			set
			{
				sharedMesh = value;
				ownsMesh = true;
			}
		}
	}
}
