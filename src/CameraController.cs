/*
 * Moves the main camera and the 2D edit camera in response to notifications. FOCUS_WORLD_CENTER
 * stores the world's center and size, then frames the whole world. CONTROLMODE_CHANGE switches
 * between the 2D edit camera and the overlook view. FURNITURE_IS_DRAG sets an edge direction that
 * Update uses to pan the 2D camera. The component expects a parent with 2DEditCamera, MapCamera
 * and FPSController children.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 镜头控制：俯视、2D编辑镜头、进入房间漫游
/// </summary>
public class CameraController : MonoBehaviour
{
	public GameObject m_smallPerson;

	private Vector3 m_worldCenter;
	private Vector2 m_worldSize;
	private Camera m_camera;
	private Camera m_2dEditCamera;
	//拖动家具到屏幕边缘时2D镜头的移动方向
	private Vector3 m_autoMove;
	/// <summary>
	/// The delegates are kept in this dictionary so that OnDestroy removes exactly the ones Awake
	/// registered.
	/// </summary>
	private Dictionary<NotifyType,EventListenerDelegate> listener = new Dictionary<NotifyType,EventListenerDelegate>();

	void Awake()
	{
		m_camera = GetComponent<Camera>();
		m_2dEditCamera = transform.parent.Find("2DEditCamera").GetComponent<Camera>();

		listener.Add(NotifyType.FOCUS_WORLD_CENTER,OnNotificationFOCUS_WORLD_CENTER);
		listener.Add(NotifyType.CONTROLMODE_CHANGE,OnNotificationCONTROLMODE_CHANGE);
		listener.Add(NotifyType.FURNITURE_IS_DRAG,OnNotificationFURNITURE_IS_DRAG);
		foreach(KeyValuePair<NotifyType,EventListenerDelegate> kv in listener)
		{
			NotifacitionCenter.GetInstance.RegisterObserver(kv.Key,kv.Value);
		}
	}

	void OnDestroy()
	{
		foreach(KeyValuePair<NotifyType,EventListenerDelegate> kv in listener)
		{
			NotifacitionCenter.GetInstance.RemoveObserver(kv.Key,kv.Value);
		}
	}

	void Update()
	{
		if(m_autoMove != Vector3.zero && m_2dEditCamera.gameObject.activeSelf)
		{
			//每秒移动半屏高，不超出世界范围
			Vector3 pos = m_2dEditCamera.transform.position + m_autoMove * m_2dEditCamera.orthographicSize * Time.deltaTime;
			// The x position is clamped to the world's width around its center. For example, with
			// center x 0 and width 20, x stays within -10 to 10. The world's size y bounds z.
			pos.x = Mathf.Clamp(pos.x, m_worldCenter.x - m_worldSize.x / 2, m_worldCenter.x + m_worldSize.x / 2);
			pos.z = Mathf.Clamp(pos.z, m_worldCenter.z - m_worldSize.y / 2, m_worldCenter.z + m_worldSize.y / 2);
			m_2dEditCamera.transform.position = pos;
		}
	}

	void OnNotificationFOCUS_WORLD_CENTER(NotifyEvent e)
	{
		Dictionary<string,string> _params = e.Params;
		m_worldCenter = new Vector3(float.Parse(_params["x"]), float.Parse(_params["y"]), float.Parse(_params["z"]));
		m_worldSize = new Vector2(float.Parse(_params["width"]), float.Parse(_params["height"]));
		LookOverlook();
		//小地图镜头在世界中心正上方
		transform.parent.Find("MapCamera").position = m_worldCenter + Vector3.up * 100;
	}

	void OnNotificationCONTROLMODE_CHANGE(NotifyEvent e)
	{
		string mode = e.Params["mode"];
		Set2DEditMode(mode == "mode2d");
		if(mode == "overlook")
		{
			LookOverlook();
		}
	}

	void OnNotificationFURNITURE_IS_DRAG(NotifyEvent e)
	{
		Dictionary<string,string> _params = e.Params;
		// Every drag event clears the movement first. A direction is set only while sta is "true"
		// and stopAutoMove is absent.
		m_autoMove = Vector3.zero;
		if(_params["sta"] != "true" || _params.ContainsKey("stopAutoMove"))
		{
			return;
		}
		if(_params.ContainsKey("arrivalScreenEdgeX"))
		{
			// Any edge value other than "left" or "down" moves the camera in the positive
			// direction.
			m_autoMove.x = _params["arrivalScreenEdgeX"] == "left" ? -1 : 1;
		}
		if(_params.ContainsKey("arrivalScreenEdgeY"))
		{
			m_autoMove.z = _params["arrivalScreenEdgeY"] == "down" ? -1 : 1;
		}
	}

	//从斜上方对准世界中心，整个世界在视野内
	private void LookOverlook()
	{
		// The distance is chosen so that half the world's diagonal fits in half the vertical field
		// of view. For example, size (30, 40) has a diagonal of 50 and, at 60°, gives 25 / tan 30°
		// ≈ 43.3.
		float distance = m_worldSize.magnitude / 2 / Mathf.Tan(m_camera.fieldOfView / 2 * Mathf.Deg2Rad);
		// Rotating Vector3.back by 50° about x places the camera above the center and on its -z
		// side, about (0, 0.77, -0.64) times the distance away.
		transform.position = m_worldCenter + Quaternion.Euler(50, 0, 0) * Vector3.back * distance;
		transform.LookAt(m_worldCenter);
	}

	//2D镜头从正上方看整个世界，家具可触控编辑
	private void Set2DEditMode(bool is2D)
	{
		m_autoMove = Vector3.zero;
		m_2dEditCamera.gameObject.SetActive(is2D);
		if(is2D)
		{
			m_2dEditCamera.orthographic = true;
			m_2dEditCamera.transform.position = m_worldCenter + Vector3.up * 100;
			m_2dEditCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
			// orthographicSize is half the view height. The larger of the world's depth and its
			// width divided by the aspect ratio is scaled by 0.6, so the view spans 1.2 times the
			// world and leaves a margin.
			m_2dEditCamera.orthographicSize = Mathf.Max(m_worldSize.y, m_worldSize.x / m_2dEditCamera.aspect) * 0.6f;

			Dictionary<string,string> _params = new Dictionary<string, string>();
			_params.Add("orthographicSize", m_2dEditCamera.orthographicSize.ToString());
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CAMERA2DEDIT_HAS_CHANGED, _params, this));
		}
		GameObject models = GameObject.Find("models");
		if(models)
		{
			foreach(Furniture furn in models.GetComponentsInChildren<Furniture>())
			{
				// Furniture components are enabled in 2D mode only.
				furn.enabled = is2D;
			}
		}
	}

	public Vector2 GetNowViewRoomSize()
	{
		return m_worldSize;
	}

	//镜头中心射线与地面的交点
	public Vector3 GetNowViewCenter()
	{
		Vector3 forward = transform.forward;
		// The camera's position is pushed along its forward direction until it reaches the height
		// of the world center.
		return transform.position + forward * ((m_worldCenter.y - transform.position.y) / forward.y);
	}

	//进入地板所在房间漫游
	public void CheckClickGroundForce(GameObject floor)
	{
		Vector3 center = floor.GetComponent<MeshRenderer>().bounds.center;
		// 1.31 is the first-person standing height, as FPSCameraController uses it.
		transform.parent.Find("FPSController").position = new Vector3(center.x, 1.31f, center.z);
		// UILogic is found on the "Canvas" object, and it finishes the switch to walking mode for
		// this floor.
		GameObject.Find("Canvas").GetComponent<UILogic>().ChangeToWalkingMode(floor);
	}
}
