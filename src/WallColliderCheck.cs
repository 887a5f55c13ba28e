/*
 * Hides a one-face wall, and its doors' and windows' renderers on the wall's own layer, in each
 * frame where the main camera is on the outward side. Init must run before Update: it caches the
 * renderer and bounds centre, and it sets realVF by casting down onto the Ground layer from 100
 * units above a point one unit along the normal.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 单面墙检测：挡在相机和房间之间的墙(连同其门窗)不显示
/// </summary>
public class WallColliderCheck : MonoBehaviour
{
	public bool isOneFace;
	//背离房间的方向
	public Vector3 realVF;
	private Vector3 m_center;
	private MeshRenderer m_mr;
	private List<GameObject> m_doors = new List<GameObject>();

	public void Init(Vector3 normal, bool needOneFace)
	{
		isOneFace = needOneFace;
		m_mr = GetComponent<MeshRenderer>();
		m_center = m_mr.bounds.center;
		// A floor (not the ground outside) one metre along the normal puts the room on that side of the wall.
		RaycastHit hit;
		Ray ray = new Ray(m_center + normal + Vector3.up * 100, Vector3.down);
		realVF = Physics.Raycast(ray, out hit, 200, LayerMask.GetMask("Ground")) && hit.collider.name.StartsWith("floor-") ? -normal : normal;
	}

	public void AddChildDoor(GameObject door)
	{
		m_doors.Add(door);
	}

	void Update()
	{
		if(!isOneFace)
		{
			return;
		}
		Camera cam = Camera.main;
		// For example, realVF (1,0,0) and a camera 3 units along +x from the centre give a dot of
		// 3 > 0, so the wall hides.
		bool show = m_mr.material.shader.name != "Shader Forge/GameShader_OneFace" || cam == null || Vector3.Dot(realVF, cam.transform.position - m_center) <= 0;
		m_mr.enabled = show;
		foreach(GameObject door in m_doors)
		{
			if(door)
			{
				//门窗的2D图标在别的层上，不受影响
				foreach(Renderer r in door.GetComponentsInChildren<Renderer>())
				{
					if(r.gameObject.layer == gameObject.layer)
					{
						r.enabled = show;
					}
				}
			}
		}
	}
}
