/*
 * Mirrors one sibling wall: CheckRealVF finds the WallColliderCheck whose realVF matches vf and
 * sets the texture, and in one-face mode LateUpdate copies that wall's visibility after its Update
 * has set it.
 */
using UnityEngine;

/// <summary>
/// 墙体侧面：随所属墙面的方向、贴图和显示状态
/// </summary>
public class SideWallCheck : MonoBehaviour
{
	private bool m_needOneFace;
	private MeshRenderer m_wall;

	public void Init(bool needOneFace)
	{
		m_needOneFace = needOneFace;
	}

	public void CheckRealVF(Vector3 vf, Texture tex)
	{
		foreach(WallColliderCheck wc in transform.parent.GetComponentsInChildren<WallColliderCheck>())
		{
			if(wc.realVF == vf)
			{
				m_wall = wc.GetComponent<MeshRenderer>();
			}
		}
		GetComponent<MeshRenderer>().material.SetTexture("_Diffuse", tex);
	}

	void LateUpdate()
	{
		if(m_needOneFace && m_wall)
		{
			GetComponent<MeshRenderer>().enabled = m_wall.enabled;
		}
	}
}
