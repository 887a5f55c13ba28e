/*
 * Simplifies the mesh on this object's MeshFilter by repeated edge collapse, driven by a slider
 * value. Each slider change copies the original mesh, reduces the copy, swaps it in and destroys
 * the previous result. Reduction builds a graph of vertices, their neighbors and their faces in
 * two shared lists. It then gives each vertex its cheapest collapse target and greedily merges the
 * cheapest allowed vertex into that target. Finally it rebuilds compact vertex, normal, UV and
 * index arrays from what remains.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MeshFaceReduceCalculation : MonoBehaviour
{
	/// <summary>
	/// The mesh the component starts with; every reduction works on a copy of it, and
	/// OnSliderValueChange never destroys it.
	/// </summary>
	Mesh originMesh;
	/// <summary>
	/// This working graph is shared by the helper methods below, and ReduceFaceCalculation clears
	/// and rebuilds it on each call.
	/// </summary>
	private RHVertexList rhVertices = new RHVertexList();		//rhVertices为顶点
	private RHTriangleList rhTriangles = new RHTriangleList();	//rhTriangles为三角形

	void Awake()
	{
		originMesh = GetComponent<MeshFilter>().mesh;
	}

	/// <summary>
	/// v is the fraction to remove, so v = 0.3 passes restPercent 0.7. Copying originMesh each time
	/// means reductions never stack on an earlier result.
	/// </summary>
	public void OnSliderValueChange(float v){
		Mesh newMesh = (Mesh)UnityEngine.Object.Instantiate(originMesh);
		newMesh = ReduceFaceCalculation(newMesh,1 - v);
		
		//上一次减面得到的mesh不再使用，释放掉
		Mesh oldMesh = GetComponent<MeshFilter>().sharedMesh;
		GetComponent<MeshFilter>().mesh = newMesh;
		// The previous reduced mesh is destroyed unless it is the original, which later calls
		// still copy.
		if (oldMesh != originMesh)
			Destroy(oldMesh);
	}

	/// <summary>
	/// Meshes with 600 vertices or fewer come back unchanged. Otherwise the input mesh is destroyed
	/// and a new one is returned, so callers must not reuse the input.
	/// </summary>
	public Mesh ReduceFaceCalculation(Mesh mesh, float restPercent = 0.1f)
	{
		int reduceLimitMinVertexCount = 600;//少于此顶点数的mesh不进行减面计算
		List<Vector3> newVertices = new List<Vector3>();//顶点位置
		for (int i = 0; i < mesh.vertices.Length; i++)
		{
			newVertices.Add(mesh.vertices[i]);
		}
		if (newVertices.Count <= reduceLimitMinVertexCount)
		{
			return mesh;
		}
		// The target vertex count never drops below 600. With 2000 vertices, restPercent 0.1 gives
		// max(600, 200) = 600, and 0.7 gives 1400.
		reduceLimitMinVertexCount = Mathf.Max(reduceLimitMinVertexCount, Mathf.RoundToInt(newVertices.Count * restPercent));
		
		List<int> newTriangles = new List<int>();
		for (int i = 0; i < mesh.triangles.Length; i++)
		{
			newTriangles.Add(mesh.triangles[i]);
		}
		List<Vector3> newNormal = new List<Vector3>();
		for (int i = 0; i < mesh.normals.Length; i++)
		{
			newNormal.Add(mesh.normals[i]);
		}
		List<Vector2> newUV = new List<Vector2>();
		for (int i = 0; i < mesh.uv.Length; i++)
		{
			newUV.Add(mesh.uv[i]);
		}
		rhVertices.Clear();
		rhTriangles.Clear();
		
		for (int i = 0; i < newVertices.Count; i++)
		{
			// Each RHVertex keeps its original index as its id, which later selects its UV and
			// maps triangles back.
			RHVertex v = new RHVertex(newVertices[i], i);
			rhVertices.Add(v);
		}
		
		for (int i = 0; i < newTriangles.Count; i += 3)
		{
			int vi0 = newTriangles[i];
			int vi1 = newTriangles[i + 1];
			int vi2 = newTriangles[i + 2];
			// Triangles with an index outside the vertex array are skipped and take no part in the
			// adjacency.
			if (vi0 < 0 || vi0 >= newVertices.Count)
				continue;
			if (vi1 < 0 || vi1 >= newVertices.Count)
				continue;
			if (vi2 < 0 || vi2 >= newVertices.Count)
				continue;
			RHVertex v0 = rhVertices.GetItemByID(vi0);
			RHVertex v1 = rhVertices.GetItemByID(vi1);
			RHVertex v2 = rhVertices.GetItemByID(vi2);
			
			v0.AddNeighbor(v1);
			v0.AddNeighbor(v2);
			
			v1.AddNeighbor(v0);
			v1.AddNeighbor(v2);
			
			v2.AddNeighbor(v0);
			v2.AddNeighbor(v1);
			
			// The triangle id is the offset of its first index, which is unique per triangle and
			// serves as the RHTriangleList key.
			RHTriangle t = new RHTriangle(v0, v1, v2, i);
			
			rhTriangles.Add(t);
			
			v0.AddFace(t);
			v1.AddFace(t);
			v2.AddFace(t);
		}
		
		// Every vertex needs a collapse target before the loop; after that, only the neighbors of
		// a collapsed vertex are recomputed.
		foreach (RHVertex v in rhVertices)
		{
			ComputeEdgeCostAtVertex(v);
		}
		// Each pass collapses the cheapest allowed vertex, stopping at the target count or when no
		// collapse passes the checks.
		while (rhVertices.Count > reduceLimitMinVertexCount)
		{
			RHVertex v = MinimumCostEdge();
			if (v == null || v.collapse == null)
			{
				break;
			}
			if (!Collapse(v, v.collapse))
			{
				break;
			}
		}
		Debug.Log("模型顶点数(" + newVertices.Count + ")降为(" + rhVertices.Count + ")");

		List<Vector3> Pos = new List<Vector3>();
		List<int> pos = new List<int>();			//用来保存需要保留的顶点
		List<Vector2> uv = new List<Vector2>();
		List<Vector3> Nor = new List<Vector3>();
		//保留减面后剩下的顶点
		for (int i = 0; i < rhVertices.Count; i++)
		{
			Pos.Add(rhVertices[i].position);
			pos.Add(rhVertices[i].id);
			if (newUV.Count > 0)
				uv.Add(newUV[rhVertices[i].id]);
			
			// The normal is averaged over the faces still attached; a vertex with no face gets a
			// zero normal.
			Vector3 n = Vector3.zero;
			int mi = rhVertices[i].face.Count;
			for (int j = 0; j < mi; j++)
			{
				n += rhVertices[i].face[j].normal;
			}
			if (mi > 0)
				n /= mi;
			Nor.Add(n);
		}
		
		//保留减面后的三角面
		List<int> tri = new List<int>();
		for (int i = 0; i < rhTriangles.Count; i++)
		{
			// IndexOf turns original ids into new indices, and any triangle naming a removed
			// vertex is dropped.
			int v0 = pos.IndexOf(rhTriangles[i].vertex[0].id);
			int v1 = pos.IndexOf(rhTriangles[i].vertex[1].id);
			int v2 = pos.IndexOf(rhTriangles[i].vertex[2].id);
			if (v0 < 0 || v1 < 0 || v2 < 0)
				continue;
			tri.Add(v0);
			tri.Add(v1);
			tri.Add(v2);
		}
		Destroy(mesh);
		return new Mesh()
		{
			vertices = Pos.ToArray(),	//顶点
			normals = Nor.ToArray(),	//法线
			uv = uv.ToArray(),
			triangles = tri.ToArray()	//三角面
		};
	}

	#region ReduceFaceCalculation
	/// <summary>
	/// A face that holds three graph vertices and a unit normal, recomputed whenever a corner
	/// changes.
	/// </summary>
	class RHTriangle
	{
		public int id;
		public RHVertex[] vertex;
		public Vector3 normal;
		
		public RHTriangle(RHVertex v0, RHVertex v1, RHVertex v2, int _id)
		{
			id = _id;
			vertex = new RHVertex[3];
			vertex[0] = v0;
			vertex[1] = v1;
			vertex[2] = v2;
			ComputeNormal();
		}
		~RHTriangle()
		{
		}
		void ComputeNormal()
		{
			// This is the cross product of the edges v0→v1 and v1→v2, so the winding order decides
			// which side the normal faces.
			normal = Vector3.Cross(
				(vertex[1].position - vertex[0].position),
				(vertex[2].position - vertex[1].position)).normalized;
		}
		/// <summary>
		/// Registers this face on v and replaces every corner at u's position with v, matching by
		/// position rather than identity. It then redirects corner neighbor lists from u to v.
		/// </summary>
		public void ReplaceVertex(RHVertex u, RHVertex v)
		{
			v.AddFace(this);
			for (int i = 0; i < vertex.Length; i++)
			{
				if (vertex[i].position == u.position)
				{
					vertex[i] = v;
				}
			}
			for (int i = 0; i < 3; i++)
			{
				if (vertex[i].neighbor.Contains(u))
				{
					vertex[i].neighbor.Remove(u);
					vertex[i].AddNeighbor(v);
				}
				// AddNeighbor ignores v itself and duplicates, so v gains only the other corners.
				v.AddNeighbor(vertex[i]);
			}
			ComputeNormal();
		}
		
		/// <summary>
		/// Positions are compared, so a different vertex at the same position counts as a match.
		/// </summary>
		public bool HasVertex(RHVertex v)
		{
			for (int i = 0; i < vertex.Length; i++)
			{
				if (vertex[i].position == v.position)
				{
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// A graph vertex in which cost is the price of collapsing onto its chosen neighbor, collapse.
	/// A negative cost marks a vertex with no neighbors.
	/// </summary>
	class RHVertex
	{
		public Vector3 position;
		public int id;
		public RHVertexList neighbor = new RHVertexList();
		public RHTriangleList face = new RHTriangleList();
		public float cost;
		public RHVertex collapse;
		
		
		public RHVertex(Vector3 v, int _id)
		{
			position = v;
			id = _id;
		}
		public void AddNeighbor(RHVertex v)
		{
			if (!neighbor.Contains(v) && v != this)
			{
				neighbor.Add(v);
			}
		}
		
		public void AddFace(RHTriangle t)
		{
			if (!face.Contains(t))
			{
				face.Add(t);
			}
		}
	}
	/// <summary>
	/// A List with a dictionary keyed on id, giving constant-time Contains and lookup; Add ignores
	/// a second vertex with the same id. The new methods hide List's, so changes made through a
	/// List&lt;RHVertex&gt; reference bypass the dictionary.
	/// </summary>
	class RHVertexList : List<RHVertex>
	{
		private Dictionary<int, RHVertex> m_dic = new Dictionary<int, RHVertex>();
		public RHVertexList() : base()
		{
		}
		public bool Contains(RHVertex item)
		{
			if (m_dic.ContainsKey(item.id))
			{
				return true;
			}
			return false;
		}
		public new void Add(RHVertex item)
		{
			if (!Contains(item))
			{
				m_dic.Add(item.id, item);
				base.Add(item);
			}
		}
		public new void Remove(RHVertex item)
		{
			if (Contains(item))
			{
				m_dic.Remove(item.id);
				base.Remove(item);
			}
		}
		public new void Clear()
		{
			m_dic.Clear();
			base.Clear();
		}
		
		public RHVertex GetItemByID(int id)
		{
			if (m_dic.ContainsKey(id))
			{
				return m_dic[id];
			}
			return null;
		}
	}
	/// <summary>
	/// Uses the same pattern, keyed on the triangle id as a string.
	/// </summary>
	class RHTriangleList : List<RHTriangle>
	{
		private Dictionary<string, RHTriangle> m_dic = new Dictionary<string, RHTriangle>();
		
		public RHTriangleList() : base()
		{
		}
		
		private string GetKey(RHTriangle item)
		{
			return item.id.ToString();
		}
		
		public bool Contains(RHTriangle item)
		{
			if (m_dic.ContainsKey(GetKey(item)))
			{
				return true;
			}
			return false;
		}
		public new void Add(RHTriangle item)
		{
			if (!Contains(item))
			{
				m_dic.Add(GetKey(item), item);
				base.Add(item);
			}
		}
		
		
		public new void Remove(RHTriangle item)
		{
			if (Contains(item))
			{
				m_dic.Remove(GetKey(item));
				base.Remove(item);
			}
		}
		
		public new void Clear()
		{
			m_dic.Clear();
			base.Clear();
		}
	}
	
	/// <summary>
	/// Scans linearly for the lowest-cost vertex whose collapse passes CheckIsNoFaceBroke. Costs at
	/// or above 1000000 are never picked, and null comes back when nothing qualifies.
	/// </summary>
	RHVertex MinimumCostEdge()
	{
		RHVertex ret = null;
		float cost = 1000000f;
		for (int i = 0; i < rhVertices.Count; i++)
		{
			RHVertex v = rhVertices[i];
			if (v.cost < 0)
			{
				continue;
			}
			if (v.collapse == null)
			{
				continue;
			}
			
			if(!CheckIsNoFaceBroke(v,v.collapse)){
				continue;
			}
			
			if (v.cost < cost)
			{
				ret = v;
				cost = v.cost;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// The cost is edge length times curvature. The sides are u's faces that also contain v, which
	/// are the faces the collapse removes. For each face of u, take the smallest (1 - dot)/2
	/// against the sides, and use the largest of these as curvature: 0 for matching normals, 1 for
	/// opposite ones. For example, length 2 with perpendicular normals costs 2 × 0.5 = 1.
	/// </summary>
	float ComputeEdgeCollapseCost(RHVertex u, RHVertex v)
	{
		float edgelength = (v.position - u.position).magnitude;
		float curvature = 0f;

		RHTriangleList sides = new RHTriangleList();
		for (int i = 0; i < u.face.Count; i++)
		{
			if (u.face[i].HasVertex(v))
			{
				sides.Add(u.face[i]);
			}
		}
		for (int i = 0; i < u.face.Count; i++)
		{
			float mincurv = 1f;
			for (int j = 0; j < sides.Count; j++)
			{
				float dp = Vector3.Dot(u.face[i].normal, sides[j].normal);
				mincurv = Mathf.Min(mincurv, (1f - dp) / 2f);
			}
			curvature = Mathf.Max(curvature, mincurv);
		}
		return edgelength * curvature;
	}
	/// <summary>
	/// Picks the neighbor with the lowest collapse cost, and the strict comparison keeps the first
	/// of equal costs. A vertex without neighbors gets -0.01 so that MinimumCostEdge skips it.
	/// </summary>
	void ComputeEdgeCostAtVertex(RHVertex v)
	{
		if (v.neighbor.Count == 0)
		{
			v.collapse = null;
			v.cost = -0.01f;
		}
		else
		{
			v.cost = 1000000f;
			v.collapse = null;
			for (int i = 0; i < v.neighbor.Count; i++)
			{
				float cost = ComputeEdgeCollapseCost(v, v.neighbor[i]);
				if (cost < v.cost)
				{
					v.collapse = v.neighbor[i];
					v.cost = cost;
				}
			}
		}
	}
	/// <summary>
	/// Removes u from the graph and from each neighbor's list, while u's own neighbor list is left
	/// as it is.
	/// </summary>
	void DeleteVertex(RHVertex u)
	{
		rhVertices.Remove(u);
		for (int i = 0; i < u.neighbor.Count; i++)
		{
			u.neighbor[i].neighbor.Remove(u);
		}
	}
	
	/// <summary>
	/// Removes t from the global list and from the face lists of u and its neighbors.
	/// </summary>
	void DeleteFace(RHVertex u, RHTriangle t)
	{
		rhTriangles.Remove(t);
		for (int i = 0; i < u.neighbor.Count; i++)
		{
			u.neighbor[i].face.Remove(t);
		}
		u.face.Remove(t);
	}
	
	/// <summary>
	/// Merges u into v: faces shared by both are deleted, u's other faces are rewired to v, and u
	/// is removed. Its former neighbors then get new costs. A null v deletes u and returns false; a
	/// failed check returns false with nothing changed.
	/// </summary>
	bool Collapse(RHVertex u, RHVertex v)
	{
		if (v == null)
		{
			DeleteVertex(u);
			return false;
		}
		if(!CheckIsNoFaceBroke(u, v)){
			return false;
		}

		//因为减面过程会修改邻接顶点，所以这里需要先导出数据
		RHVertexList saveNeighbors = new RHVertexList();
		for (int i = 0; i < u.neighbor.Count; i++)
		{
			saveNeighbors.Add(u.neighbor[i]);
		}
		// The loop runs backwards because DeleteFace removes entries from u.face.
		for (int i = u.face.Count - 1; i >= 0; i--)
		{
			if (u.face[i].HasVertex(v))
			{
				DeleteFace(u, u.face[i]);
			}
		}
		for (int i = u.face.Count - 1; i >= 0; i--)
		{
			u.face[i].ReplaceVertex(u, v);
		}
		DeleteVertex(u);
		for (int i = 0; i < saveNeighbors.Count; i++)
		{
			ComputeEdgeCostAtVertex(saveNeighbors[i]);
		}
		return true;
	}

	//检查是否会把面减破
	bool CheckIsNoFaceBroke(RHVertex u, RHVertex v)
	{
		int sharedCount = 0;
		for (int i = u.face.Count - 1; i >= 0; i--)
		{
			if (u.face[i].HasVertex(v))
			{
				sharedCount++;
			}
		}
		if(sharedCount < 2){
			return false;
		}
		//当面数就剩3时，说明无法减面了
		if(u.face.Count < 4){
			return false;
		}
		return true;
	}
	#endregion
}
