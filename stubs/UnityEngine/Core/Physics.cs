// Stand-in for UnityEngine's Physics ray casts, colliders and Rigidbody (the Unity engine cannot run here).
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// The world-space box around the collider's local box.
		public Bounds bounds
		{
			get
			{
				// Gives the box even for a disabled collider or an inactive object, where Unity's
				// Collider.bounds is an empty box.
				return LocalBounds().TransformedBy(transform.localToWorldMatrix);
			}
		}

		internal abstract Bounds LocalBounds();

		internal abstract bool Raycast(Ray ray, ref RaycastHit hit);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds LocalBounds()
		{
			return new Bounds(center, size);
		}

		// Slab test in the collider's local space; the ray parameter carries over to world space unchanged.
		internal override bool Raycast(Ray ray, ref RaycastHit hit)
		{
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
			Vector3 lo = center - size / 2, hi = center + size / 2;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int a = 0; a < 3; a++)
			{
				if (Math.Abs(d[a]) < 1e-9f)
				{
					if (o[a] < lo[a] || o[a] > hi[a])
						return false;
					continue;
				}
				float t1 = (lo[a] - o[a]) / d[a], t2 = (hi[a] - o[a]) / d[a];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || near < 0 || near > hit.distance)
				return false;
			hit.point = ray.origin + ray.direction * near;
			hit.distance = near;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override Bounds LocalBounds()
		{
			return sharedMesh != null ? sharedMesh.bounds : new Bounds();
		}

		// Both faces of every triangle, in world space.
		internal override bool Raycast(Ray ray, ref RaycastHit hit)
		{
			if (sharedMesh == null)
				return false;
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3[] v = sharedMesh.vertices;
			for (int i = 0; i < v.Length; i++)
				v[i] = m.MultiplyPoint3x4(v[i]);
			int[] tris = sharedMesh.triangles;
			bool found = false;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				// Only near-parallel triangles are skipped; the sign of det is never checked, so
				// back faces are hit, whereas a Unity ray misses a mesh collider's back faces.
				if (Math.Abs(det) < 1e-12f)
					continue;
				Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
				float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ray.direction, q) / det, t = Vector3.Dot(e2, q) / det;
				if (u < 0 || w < 0 || u + w > 1 || t < 0 || t > hit.distance)
					continue;
				hit.point = ray.origin + ray.direction * t;
				hit.distance = t;
				found = true;
			}
			return found;
		}
	}

	public enum RigidbodyConstraints
	{
		FreezeAll = 126
	}

	/// <summary>
	/// Has only these two fields; Unity's Rigidbody also carries velocity, mass and forces.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public RigidbodyConstraints constraints;
	}

	public static class Physics
	{
		// The nearest enabled collider (triggers included) on the layers of the mask.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = maxDistance };
			foreach (GameObject go in Engine.objects)
				if ((layerMask & 1 << go.layer) != 0 && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is Collider col && col.enabled && col.Raycast(ray, ref hitInfo))
							hitInfo.collider = col;
			if (hitInfo.collider != null)
				return true;
			hitInfo = new RaycastHit();
			return false;
		}
	}
}
