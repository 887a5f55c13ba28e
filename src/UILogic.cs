/*
 * Drives the on-screen controls of a room-design scene. It wires the buttons in the corner panels
 * to handlers and registers for notification-center events. It switches between an overhead 3D
 * view, a first-person walking view and a 2D edit mode by swapping cameras, wall shaders, ceiling
 * lights and panels. Mode state lives in static fields (is2DEditMode, RenderMode, the selected
 * room id) and in a static reference to the live instance set in Awake, which static members use
 * to reach the scene. Furniture edits are recorded as SaveManager steps, saving encrypts the scene
 * JSON and posts it over HTTP, and leaving the scene tears it down and calls into the Android
 * activity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

public class UILogic : MonoBehaviour {

	/// <summary>
	/// Camera for the small map. ShowSmallMap activates and sizes it in walking mode. When it is
	/// unassigned, the small map and the big-map button do nothing.
	/// </summary>
	public Camera mapCamera;
	public GameObject mapCameraBg;
	public GameObject mapCameraBtn;
	public UITableView tableView_selectRoom;
	/// <summary>
	/// Static, so it outlives this instance; Start resets it to false. OnButtonClick_back and
	/// ExitGame read it to decide how to leave the scene.
	/// </summary>
	public static bool is2DEditMode = false;
	/// <summary>
	/// Holds 2 after OnButtonClick_overlook and 0 after OnButtonClick_walking. OnButtonClick_render
	/// refuses to render when it is 1 with no room selected. It is also sent as the "renderMode"
	/// parameter of CONTROLMODE_CHANGE.
	/// </summary>
	public static int RenderMode = 2;

	//用于管理渲染logo闪烁
	public GameObject loadingCover;

	private Toggle btn_overlook;
	private Toggle btn_panorama;
	private static string m_selectedRoomID = string.Empty;
	/// <summary>
	/// Every assignment redraws the room list with reset false, so the highlighted entry follows
	/// the selection without the list jumping. Before Awake has set thiz, the value is only stored.
	/// </summary>
	public static string SelectedRoomID
	{
		get
		{
			return m_selectedRoomID;
		}
		set
		{
			m_selectedRoomID = value;
			if(thiz)
			{
				thiz.RefreshRoomScrollView(false);
			}
		}
	}
	/// <summary>
	/// shrink1 is true while the mode panel is open and shrink2 while the room-select panel is
	/// open; each toggle handler flips its flag before animating.
	/// </summary>
	bool shrink1 = false;
	bool shrink2 = false;
	Button btn_mode;
	Button btn_selectRoom;
	Button btn_2Dor3D;
	/// <summary>
	/// Set by SHOW_UI_FURNITURE_SELECTED_LAYER and cleared by UNSELECT_ALL_FURNITURE. Every 2D edit
	/// button does nothing while it is null.
	/// </summary>
	private Furniture m_selectFurniture;
	/// <summary>
	/// Holds the most recent tween per image, so UIImageMoveTo can ignore a repeated request or
	/// kill a tween it replaces.
	/// </summary>
	private Dictionary<Image,Tweener> m_tweener_dic = new Dictionary<Image,Tweener>();

	/// <summary>
	/// Uses thiz without a check, so it can only run after Awake has stored the instance.
	/// </summary>
	public static void HideAllFunctionButtons()
	{
		thiz.transform.Find("tr/Node_Chain").gameObject.SetActive(false);
		thiz.transform.Find("tr/Node_Mode_New").gameObject.SetActive(false);
		thiz.transform.Find("tr/Btn_Mode_New").gameObject.SetActive(false);

		thiz.transform.Find("tr/Btn_Render").gameObject.SetActive(false);
		thiz.transform.Find("tr/Btn_2Dor3D").gameObject.SetActive(false);
		thiz.transform.Find("tr/Btn_Furniture").gameObject.SetActive(false);

		thiz.transform.Find("tm/Image").gameObject.SetActive(false);

		thiz.transform.Find("tl/SaveDesign").gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Runs before any Start, so the SelectedRoomID setter and the static helpers can reach this
	/// instance from the first frame.
	/// </summary>
	void Awake()
	{
		thiz = this;
	}

	// Use this for initialization
	void Start ()
	{
		//初始化按钮事件
		Button btn_back = transform.Find("tr/Btn_Back").GetComponent<Button>();
		btn_2Dor3D = transform.Find("tr/Btn_2Dor3D").GetComponent<Button>();
		
		btn_mode = transform.Find("tr/Btn_Mode_New").GetComponent<Button>();
		btn_overlook = transform.Find("tr/Node_Mode_New/ToggleGroup/Toggle1").GetComponent<Toggle>();
		btn_panorama = transform.Find("tr/Node_Mode_New/ToggleGroup/Toggle2").GetComponent<Toggle>();
		Button btn_render = transform.Find("tr/Btn_Render").GetComponent<Button>();
		Button btn_furniture = transform.Find("tr/Btn_Furniture").GetComponent<Button>();

		Button btn_save_backward = transform.Find("tl/SaveDesign/btn1").GetComponent<Button>();
		Button btn_save_forward = transform.Find("tl/SaveDesign/btn2").GetComponent<Button>();
		Button btn_save_save = transform.Find("tl/SaveDesign/btn3").GetComponent<Button>();

		EventTriggerListener.Get(btn_back.gameObject).onClick = OnButtonClick_back;
		EventTriggerListener.Get(btn_2Dor3D.gameObject).onClick = OnButtonClick_2Dor3D;

		EventTriggerListener.Get(btn_mode.gameObject).onClick = OnButtonClick_openMode2;
		EventTriggerListener.Get(btn_overlook.gameObject).onClick = OnButtonClick_overlook;
		EventTriggerListener.Get(btn_panorama.gameObject).onClick = OnButtonClick_panorama;

		EventTriggerListener.Get(btn_render.gameObject).onClick = OnButtonClick_render;
		EventTriggerListener.Get(btn_furniture.gameObject).onClick = OnButtonClick_furniture;

		EventTriggerListener.Get(btn_save_backward.gameObject).onClick = OnButtonClick_drawBackward;
		EventTriggerListener.Get(btn_save_forward.gameObject).onClick = OnButtonClick_drawForward;
		EventTriggerListener.Get(btn_save_save.gameObject).onClick = OnButtonClick_save;

		if(mapCameraBtn)
		{
			Button btn_open_big_map = mapCameraBtn.GetComponent<Button>();
			EventTriggerListener.Get(btn_open_big_map.gameObject).onClick = OnButtonClick_openBigMap;

		}

		// The 2D flag is reset because static fields keep their value across scene loads. The
		// overlook call then puts the scene into the overhead camera and clears the selected room.
		// Since RenderMode is static too, that call also posts HIDE_UI_LAYER if an earlier session
		// left it at 0.
		is2DEditMode = false;
		Set2DEditModeFunction();
		OnButtonClick_overlook(btn_overlook.gameObject);

		//初始化列表数据
		if(tableView_selectRoom != null)
		{
			// The first delegate fills a cell from a KeyValuePair of room id and room name
			// supplied by RefreshRoomScrollView, colouring the selected room teal and the others
			// black. The second delegate handles a click on a cell.
			tableView_selectRoom.SetDelegate(
				delegate(int index, GameObject cell, object data)
				{
					KeyValuePair<string,string> roomKV = (KeyValuePair<string,string>)data;
					string id = roomKV.Key;
					string name = roomKV.Value;

					Text txt = cell.transform.Find("Button/Text").GetComponent<Text>();
					txt.text = name;
					if(id == SelectedRoomID)
					{
						txt.color = new Color(0,192f/255f,199f/255f);
					}
					else
					{
						txt.color = new Color(0,0,0);
					}
				},
				delegate(int index, GameObject cell, object data)
				{
					// Selects the clicked room, then looks for the floor whose name after the
					// first '-' equals the id: "floor-12" gives "12". A name without '-' is
					// compared whole, because IndexOf returns -1 and Substring(0) keeps the full
					// name.
					SelectedRoomID = ((KeyValuePair<string,string>)data).Key;
					GameObject floor = null;
					// An object named "floors" must exist in the scene; otherwise the loop below
					// throws.
					GameObject floors = GameObject.Find("floors");
					for(int i=0;i<floors.transform.childCount;i++)
					{
						Transform tran = floors.transform.GetChild(i);
						if(tran.name.Substring(tran.name.IndexOf("-")+1) == SelectedRoomID)
						{
							floor = tran.gameObject;
							break;
						}
					}
					if(floor)
					{
						GameObject cameraController = GameObject.Find("CameraController");
						CameraController cc = cameraController.transform.Find("Main Camera").GetComponent<CameraController>();
						// Hands the matched floor to the main camera's CameraController; when no
						// floor matches, only the selection changes.
						cc.CheckClickGroundForce(floor);
					}
				}
				,null);

		}

		//设定通知。
		listener.Add(NotifyType.FOCUS_WORLD_CENTER,OnNotificationFOCUS_WORLD_CENTER);
		// Each handler is kept in the listener dictionary so OnDestroy can unregister exactly the
		// same delegates.
		listener.Add(NotifyType.START_WITH_3D,OnNotificationSTART_WITH_3D);
		listener.Add(NotifyType.START_WITH_2D,OnNotificationSTART_WITH_2D);
		listener.Add(NotifyType.SHOW_UI_LAYER,OnNotificationSHOW_UI_LAYER);
		listener.Add(NotifyType.HIDE_UI_LAYER,OnNotificationHIDE_UI_LAYER);
		listener.Add(NotifyType.UNSELECT_ALL_FURNITURE,OnNotificationUNSELECT_ALL_FURNITURE);
		listener.Add(NotifyType.SHOW_UI_FURNITURE_SELECTED_LAYER,OnNotificationSHOW_UI_FURNITURE_SELECTED_LAYER);
		listener.Add(NotifyType.CAMERA2DEDIT_HAS_CHANGED,OnNotificationCAMERA2DEDIT_HAS_CHANGED);
		listener.Add(NotifyType.SAVE_MANAGER_STEP_INDEX_CHANGE,OnNotificationSAVE_MANAGER_STEP_INDEX_CHANGE);
		foreach(KeyValuePair<NotifyType,EventListenerDelegate> kv in listener)
		{
			NotifacitionCenter.GetInstance.RegisterObserver(kv.Key,kv.Value);
		}
	}

	/// <summary>
	/// Pairs each notification type with its handler; it is filled in Start and walked in both
	/// Start and OnDestroy.
	/// </summary>
	private Dictionary<NotifyType,EventListenerDelegate> listener = new Dictionary<NotifyType,EventListenerDelegate>();
	private void OnDestroy()
	{
		foreach(KeyValuePair<NotifyType,EventListenerDelegate> kv in listener)
		{
			NotifacitionCenter.GetInstance.RemoveObserver(kv.Key,kv.Value);
		}
	}

	/// <summary>
	/// Rebuilds the list from CreateWorld.worldRoomFuncNameDic in dictionary enumeration order. By
	/// default the view is reset; the SelectedRoomID setter passes false to keep the current
	/// position.
	/// </summary>
	private void RefreshRoomScrollView(bool reset = true)
	{
		if(tableView_selectRoom != null)
		{
			Dictionary<string,string> worldRoomFuncNameDic = CreateWorld.worldRoomFuncNameDic;
			List<object> dataSource = new List<object>();
			foreach(KeyValuePair<string,string> kv in worldRoomFuncNameDic)
			{
				dataSource.Add(kv);
			}
			tableView_selectRoom.RefreshView(dataSource,reset);
		}
	}



	/// <summary>
	/// Slides each corner panel outward by endY. The left panels move to x = -endY, the top-right
	/// panel to +endY, the top-middle panel up and the bottom-middle and bottom-right panels down.
	/// Start position (0,0) serves only to scale the duration in UIImageMoveTo. An open mode panel
	/// is also closed.
	/// </summary>
	void HideUILayer(float animationTime,float endY,string id)
	{
		UIImageMoveTo(id,transform.Find("tl").GetComponent<Image>(),new Vector2(0,0),new Vector2(-endY,0),animationTime);
		UIImageMoveTo(id,transform.Find("tm").GetComponent<Image>(),new Vector2(0,0),new Vector2(0,endY),animationTime);
		UIImageMoveTo(id,transform.Find("tr").GetComponent<Image>(),new Vector2(0,0),new Vector2(endY,0),animationTime);
		UIImageMoveTo(id,transform.Find("bl").GetComponent<Image>(),new Vector2(0,0),new Vector2(-endY,0),animationTime);
		UIImageMoveTo(id,transform.Find("bm").GetComponent<Image>(),new Vector2(0,0),new Vector2(0,-endY),animationTime);
		UIImageMoveTo(id,transform.Find("br").GetComponent<Image>(),new Vector2(0,0),new Vector2(0,-endY),animationTime);

		if(shrink1)
		{
			OnButtonClick_openMode2(null);
		}
	}

	/// <summary>
	/// Reverse of HideUILayer. Because the id is "show", UIImageMoveTo delays each tween by one
	/// second.
	/// </summary>
	void ShowUILayer(float animationTime,float startY,string id)
	{
		UIImageMoveTo(id,transform.Find("tl").GetComponent<Image>(),new Vector2(-startY,0),new Vector2(0,0),animationTime);
		UIImageMoveTo(id,transform.Find("tm").GetComponent<Image>(),new Vector2(0,startY),new Vector2(0,0),animationTime);
		UIImageMoveTo(id,transform.Find("tr").GetComponent<Image>(),new Vector2(startY,0),new Vector2(0,0),animationTime);
		UIImageMoveTo(id,transform.Find("bl").GetComponent<Image>(),new Vector2(-startY,0),new Vector2(0,0),animationTime);
		UIImageMoveTo(id,transform.Find("bm").GetComponent<Image>(),new Vector2(0,-startY),new Vector2(0,0),animationTime);
		UIImageMoveTo(id,transform.Find("br").GetComponent<Image>(),new Vector2(0,-startY),new Vector2(0,0),animationTime);
	}

	void OnNotificationFOCUS_WORLD_CENTER(NotifyEvent e)
	{
		RefreshRoomScrollView();
	}

	/// <summary>
	/// The button label names the mode it will switch to, so starting in 3D sets it to "2D";
	/// OnButtonClick_2Dor3D later reads this label to decide which way to switch.
	/// </summary>
	void OnNotificationSTART_WITH_3D(NotifyEvent e)
	{
		GameObject btn = btn_2Dor3D.gameObject;
		btn.SetActive(true);
		Text txt = btn.GetComponentInChildren<Text>();
		Image img = btn.transform.FindChild("Image").GetComponent<Image>();
		txt.text = "2D";
		img.sprite = Resources.Load("UI/icon_2dEdit",typeof(Sprite)) as Sprite;
		ChangeTo3DDesignMode();
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));
	}
	/// <summary>
	/// Same as the 3D start with labels swapped. It also announces mode2d through
	/// CONTROLMODE_CHANGE, which the 3D start does not do.
	/// </summary>
	void OnNotificationSTART_WITH_2D(NotifyEvent e)
	{
		GameObject btn = btn_2Dor3D.gameObject;
		btn.SetActive(true);
		Text txt = btn.GetComponentInChildren<Text>();
		Image img = btn.transform.FindChild("Image").GetComponent<Image>();
		txt.text = "3D";
		img.sprite = Resources.Load("UI/icon_3dMode",typeof(Sprite)) as Sprite;
		ChangeTo2DEditMode();
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));
		Dictionary<string,string> _params =new  Dictionary<string, string>();
		_params.Add("mode","mode2d");
		_params.Add("renderMode",RenderMode.ToString());
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CONTROLMODE_CHANGE,_params));
	}

	/// <summary>
	/// Panels move 140 units over at most 0.5 s; the same numbers are used for showing, so the two
	/// movements mirror each other.
	/// </summary>
	void OnNotificationHIDE_UI_LAYER(NotifyEvent e)
	{
		float animationTime = 0.5f;
		float endY = 140;
		string id = "hide";
		HideUILayer(animationTime,endY,id);
	}

	void OnNotificationSHOW_UI_LAYER(NotifyEvent e)
	{
		float animationTime = 0.5f;
		float endY = 140;
		string id = "show";
		ShowUILayer(animationTime,endY,id);
	}

	/// <summary>
	/// The furniture menu is not deactivated here. It is parked at y = 45, and the selection
	/// handler activates it and moves it to y = -45.
	/// </summary>
	void OnNotificationUNSELECT_ALL_FURNITURE(NotifyEvent e)
	{
		m_selectFurniture = null;
		Image btn_image_menu = transform.Find("tm/Image").GetComponent<Image>();
		btn_image_menu.rectTransform.anchoredPosition = new Vector2(0,45);
	}

	void OnNotificationSHOW_UI_FURNITURE_SELECTED_LAYER(NotifyEvent e)
	{
		m_selectFurniture = e.Sender as Furniture;
		transform.Find("tm/Image").gameObject.SetActive(true);
		Image btn_image_menu = transform.Find("tm/Image").GetComponent<Image>();
		btn_image_menu.rectTransform.anchoredPosition = new Vector2(0,-45);
	}
	/// <summary>
	/// Acts only when the event carries "orthographicSize" and a furniture piece is selected; the
	/// piece then readjusts its own text size.
	/// </summary>
	void OnNotificationCAMERA2DEDIT_HAS_CHANGED(NotifyEvent e)
	{
		Dictionary<string,string> _params = e.Params;
		if(_params.ContainsKey("orthographicSize"))
		{
			if(m_selectFurniture)
			{
				float ss = float.Parse(_params["orthographicSize"]);
				m_selectFurniture.AdjuestTextSize();
			}
		}
	}

	/// <summary>
	/// Greys out undo and redo by colour only; the buttons stay clickable. Undo is bright when
	/// now_index &gt; 1, and redo is bright when now_index &lt;= max_index - 1. With max 5: at now
	/// 1 undo is grey and redo bright, at now 5 undo is bright and redo grey. A missing key throws.
	/// </summary>
	void OnNotificationSAVE_MANAGER_STEP_INDEX_CHANGE(NotifyEvent e)
	{
		Dictionary<string,string> _params = e.Params;
		int max_index = int.Parse(_params["max_index"]);
		int index = int.Parse(_params["now_index"]);
		Button btn_1 = transform.Find("tl/SaveDesign/btn1").GetComponent<Button>();
		if(index>1)
		{
			btn_1.transform.FindChild("Image").GetComponent<Image>().color = new Color(1,1,1,1);
			btn_1.transform.FindChild("Text").GetComponent<Text>().color = new Color(1,1,1,1);
		}
		else
		{
			btn_1.transform.FindChild("Image").GetComponent<Image>().color = new Color(0.6f,0.6f,0.6f,1);
			btn_1.transform.FindChild("Text").GetComponent<Text>().color = new Color(0.6f,0.6f,0.6f,1);
		}
		Button btn_2 = transform.Find("tl/SaveDesign/btn2").GetComponent<Button>();
		if(index<=max_index-1)
		{
			btn_2.transform.FindChild("Image").GetComponent<Image>().color = new Color(1,1,1,1);
			btn_2.transform.FindChild("Text").GetComponent<Text>().color = new Color(1,1,1,1);
		}
		else
		{
			btn_2.transform.FindChild("Image").GetComponent<Image>().color = new Color(0.6f,0.6f,0.6f,1);
			btn_2.transform.FindChild("Text").GetComponent<Text>().color = new Color(0.6f,0.6f,0.6f,1);
		}
	}
	
	/// <summary>
	/// Skips the move when the image is already at endPos. With an active tween of the same id, the
	/// request is ignored, except for "immidiatly", which always restarts. Active "show" and
	/// "immidiatly" tweens are killed first. An active "hide" tween meeting a different id is left
	/// running alongside the new one.
	/// </summary>
	public void UIImageMoveTo(string id,Image image,Vector2 startPos,Vector2 endPos,float time)
	{
		RectTransform rectTrans = image.rectTransform;

		if(rectTrans.anchoredPosition == endPos)
		{
			return;
		}

		if(m_tweener_dic.ContainsKey(image))
		{
			if(m_tweener_dic[image].IsActive())
			{
				if((string)m_tweener_dic[image].id == id && id != "immidiatly")
				{
					return;
				}

				if((string)m_tweener_dic[image].id == "show" || (string)m_tweener_dic[image].id == "immidiatly")
				{
					m_tweener_dic[image].Kill();
				}
			}
		}

		// Scales the duration by the distance still to travel. From (0,0) to (140,0) with the
		// image at (70,0), the percentage is 0.5, so a 0.5 s move takes 0.25 s.
		float percentage = ((rectTrans.anchoredPosition - endPos).magnitude/(startPos-endPos).magnitude);

		// DOTween drives anchoredPosition through the getter/setter pair, so the move works in the
		// panel's anchored coordinates.
		Tweener tween = DOTween.To(() => rectTrans.anchoredPosition, (Vector2 v) => rectTrans.anchoredPosition = v, endPos, time*percentage);
		tween.SetId(id);
		if(id == "show")
		{
			tween.SetDelay(1);
		}

		if(!m_tweener_dic.ContainsKey(image))
		{
			m_tweener_dic.Add(image,tween);
		}
		else
		{
			m_tweener_dic[image] = tween;
		}
	}

	/// <summary>
	/// Walks every descendant depth-first. Walls with WallColliderCheck.isOneFace get the one-face
	/// or the normal shader. Side walls have their renderer switched on when going two-faced but
	/// are not switched off again. Reading .material gives each renderer its own material instance.
	/// </summary>
	private void SetAllWallsFaceMode(GameObject obj,bool isOneFace)
	{
		if(obj == null)
		{
			return;
		}
		for(int i=0;i<obj.transform.childCount;i++)
		{
			GameObject tempObj = obj.transform.GetChild(i).gameObject;
			WallColliderCheck wc = tempObj.GetComponent<WallColliderCheck>();
			if(wc != null)
			{
				if(wc.isOneFace)
				{
					Material m = tempObj.GetComponent<MeshRenderer>().material;
					if(isOneFace)
					{
						m.shader = Shader.Find("Shader Forge/GameShader_OneFace");
					}
					else
					{
						m.shader = Shader.Find("Shader Forge/GameShader");
					}
				}

			}
			if(!isOneFace)
			{
				SideWallCheck sw = tempObj.GetComponent<SideWallCheck>();
				if(sw != null)
				{
					tempObj.GetComponent<MeshRenderer>().enabled = true;
				}
			}
			SetAllWallsFaceMode(tempObj,isOneFace);
		}
	}

	/// <summary>
	/// Takes the room id from the floor name after the first '-', the same rule the room list uses,
	/// before switching to the walking view.
	/// </summary>
	public void ChangeToWalkingMode(GameObject floor)
	{
		SelectedRoomID = floor.name.Substring(floor.name.IndexOf("-")+1);
		OnButtonClick_walking(null);
	}

	/// <summary>
	/// Sets RenderMode to 0 and makes walls two-faced. It opens the small map, swaps the overhead
	/// camera for the first-person controller and marks the panorama toggle as on. The UI camera is
	/// deactivated and reactivated in the same call, so its OnDisable and OnEnable both run.
	/// </summary>
	void OnButtonClick_walking(GameObject go)
	{
		RenderMode = 0;
		GameObject cameraController = GameObject.Find("CameraController");
		SetAllWallsFaceMode(GameObject.Find("walls"),false);
		
		//打开小地图
		ShowSmallMap();
		//关闭上帝镜头。
		cameraController.transform.Find("Main Camera").gameObject.SetActive(false);
		//打开全景镜头
		cameraController.transform.Find("FPSController").gameObject.SetActive(true);

		GameObject canvas = GameObject.Find("Canvas");

		btn_panorama.isOn = true;
		btn_overlook.isOn = false;

		canvas.transform.Find("UICamera").gameObject.SetActive(false);
		canvas.transform.Find("UICamera").gameObject.SetActive(true);

		GameObject.Find("FPSCameraController").GetComponent<FPSCameraController>().enabled = true;
	}
	
	/// <summary>
	/// Opening slides Node_Mode_New from x = 250 to 0 under the "immidiatly" id, so it interrupts
	/// any running panel tween. The arrow delay is read from the panel's current x: at 250 it waits
	/// 0.5 s, halfway at 125 only 0.25 s. Closing stops that coroutine and hides the arrow at once.
	/// </summary>
	void OnButtonClick_openMode2(GameObject go)
	{
		shrink1 = !shrink1;
		if(shrink1)
		{
			UIImageMoveTo("immidiatly",transform.Find("tr/Node_Mode_New").GetComponent<Image>(),new Vector2(250,0),new Vector2(0,0),0.5f);
			float time = (transform.Find("tr/Node_Mode_New").GetComponent<RectTransform>().anchoredPosition.x/250f)*0.5f;
			// Started by name, because StopCoroutine with a string only stops coroutines started
			// with that same string.
			StartCoroutine("DelayShowBtnModeNewArrow",time);
		}
		else
		{
			StopCoroutine("DelayShowBtnModeNewArrow");
			transform.Find("tr/Btn_Mode_New/arrow").gameObject.SetActive(false);
			
			UIImageMoveTo("immidiatly",transform.Find("tr/Node_Mode_New").GetComponent<Image>(),new Vector2(0,0),new Vector2(250,0),0.5f);
		}
	}

	IEnumerator DelayShowBtnModeNewArrow(float time)
	{
		yield return new WaitForSeconds(time);
		transform.Find("tr/Btn_Mode_New/arrow").gameObject.SetActive(true);
	}

	/// <summary>
	/// Plays the legacy Animation clip forward when opening and backward (speed -1) when closing,
	/// resuming from the clip's current point if it is still playing. The chained animation on the
	/// grandparent plays in the same direction. An open room-select panel is closed first.
	/// </summary>
	void OnButtonClick_openMode(GameObject go)
	{
		shrink1 = !shrink1;
		Animation animation1 = go.transform.parent.GetComponent<Animation>();
		if(animation1 != null)
		{
			if(shrink1)
			{
				float time = 0f;
				if(animation1.IsPlaying("btnAnimation1"))
				{
					time = animation1["btnAnimation1"].normalizedTime;
				}
				animation1["btnAnimation1"].time = time;
				animation1["btnAnimation1"].speed = 1f;
				if(shrink2)
				{
					OnButtonClick_openSelectRoom(btn_selectRoom.gameObject);
				}
				Animation animation2 = go.transform.parent.parent.GetComponent<Animation>();
				if(animation2 != null)
				{
					animation2["btnChainAnimation1"].time = time;
					animation2["btnChainAnimation1"].speed = 1f;
					animation2.Play();
				}
			}
			else
			{
				float time = animation1["btnAnimation1"].clip.length;
				if(animation1.IsPlaying("btnAnimation1"))
				{
					time = animation1["btnAnimation1"].normalizedTime;
				}
				animation1["btnAnimation1"].time = time;
				animation1["btnAnimation1"].speed = -1f;
				
				Animation animation2 = go.transform.parent.parent.GetComponent<Animation>();
				if(animation2 != null)
				{
					animation2["btnChainAnimation1"].time = time;
					animation2["btnChainAnimation1"].speed = -1f;
					animation2.Play();
				}
			}
			animation1.Play();
		}
	}

	/// <summary>
	/// Room-select counterpart of OnButtonClick_openMode. The room list is rebuilt before the panel
	/// opens, and an open mode panel is closed.
	/// </summary>
	void OnButtonClick_openSelectRoom(GameObject go)
	{
		shrink2 = !shrink2;
		Animation animation1 = go.transform.parent.GetComponent<Animation>();

		if(animation1 != null)
		{
			if(shrink2)
			{
				RefreshRoomScrollView();

				float time = 0f;
				if(animation1.IsPlaying("btnAnimation2"))
				{
					time = animation1["btnAnimation2"].normalizedTime;
				}
				animation1["btnAnimation2"].time = time;
				animation1["btnAnimation2"].speed = 1f;
				if(shrink1)
				{
					OnButtonClick_openMode(btn_mode.gameObject);
				}
			}
			else
			{
				float time = animation1["btnAnimation2"].clip.length;
				if(animation1.IsPlaying("btnAnimation2"))
				{
					time = animation1["btnAnimation2"].normalizedTime;
				}
				animation1["btnAnimation2"].time = time;
				animation1["btnAnimation2"].speed = -1f;
				
			}
			animation1.Play();
		}
	}


	/// <summary>
	/// Makes walls one-faced and turns off the first-person controller. isFPS is read before that
	/// switch-off because it decides whether the overhead camera copies the walker's position,
	/// rotation and a 60° field of view. Afterwards only the main camera is active; the FPS and 2D
	/// edit cameras are off.
	/// </summary>
	void OnButtonClick_3d(GameObject go)
	{
		SetAllWallsFaceMode(GameObject.Find("walls"),true);
		
		bool isFPS = GameObject.Find("FPSCameraController").GetComponent<FPSCameraController>().enabled;
		GameObject.Find("FPSCameraController").GetComponent<FPSCameraController>().enabled = false;
		
		GameObject cameraController = GameObject.Find("CameraController");
		if(isFPS)
		{
			cameraController.transform.Find("Main Camera").transform.position = cameraController.transform.Find("FPSController").transform.position;
			cameraController.transform.Find("Main Camera").transform.rotation = cameraController.transform.Find("FPSController").transform.rotation;
			cameraController.transform.Find("Main Camera").GetComponent<Camera>().fieldOfView = 60;
		}
		
		cameraController.transform.Find("FPSController").gameObject.SetActive(false);
		cameraController.transform.Find("Main Camera").gameObject.SetActive(true);
		//2D镜头关。

		cameraController.transform.Find("2DEditCamera").gameObject.SetActive(false);
	}

	/// <summary>
	/// The label text decides the switch: "2D" goes to 2D edit and "3D" goes to 3D. Any other text
	/// leaves everything unchanged. Both branches hide the UI layer and announce the new mode with
	/// the current RenderMode.
	/// </summary>
	void OnButtonClick_2Dor3D(GameObject go)
	{
		Text txt = go.GetComponentInChildren<Text>();
		Image img = go.transform.FindChild("Image").GetComponent<Image>();
		
		if(txt.text == "2D")
		{
			txt.text = "3D";
			img.sprite = Resources.Load("UI/icon_3dMode",typeof(Sprite)) as Sprite;
			ChangeTo2DEditMode();
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));

			Dictionary<string,string> _params =new  Dictionary<string, string>();
			_params.Add("mode","mode2d");
			_params.Add("renderMode",RenderMode.ToString());
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CONTROLMODE_CHANGE,_params));
		}
		else if(txt.text == "3D")
		{
			txt.text = "2D";
			img.sprite = Resources.Load("UI/icon_2dEdit",typeof(Sprite)) as Sprite;
			ChangeTo3DDesignMode();
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));
			
			Dictionary<string,string> _params =new  Dictionary<string, string>();
			_params.Add("mode","mode3d");
			_params.Add("renderMode",RenderMode.ToString());
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CONTROLMODE_CHANGE,_params));
		}

	}

	/// <summary>
	/// Deselects furniture, hides the 3D mode and render controls, shows the furniture button and
	/// turns ceiling lights to zero. Pending show or hide calls for the save panel are cancelled
	/// before a new one is scheduled, so fast toggling cannot leave the panel in the wrong state.
	/// The panel appears after 0.5 s.
	/// </summary>
	private void ChangeTo2DEditMode()
	{
		is2DEditMode = true;

		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE));

		transform.Find("tr/Node_Chain").gameObject.SetActive(false);

		transform.Find("tr/Node_Mode_New").gameObject.SetActive(false);
		transform.Find("tr/Btn_Mode_New").gameObject.SetActive(false);


		transform.Find("tr/Btn_Render").gameObject.SetActive(false);
		transform.Find("tr/Btn_Furniture").gameObject.SetActive(true);

		Light[] lights = GameObject.Find("ceilings").GetComponentsInChildren<Light>();
		for(int i=0;i<lights.Length;i++)
		{
			lights[i].intensity = 0f;
		}

		if(IsInvoking("DelayShowSavePanel"))
		{
			CancelInvoke("DelayShowSavePanel");
		}
		if(IsInvoking("DelayHideSavePanel"))
		{
			CancelInvoke("DelayHideSavePanel");
		}
		Invoke("DelayShowSavePanel",0.5f);
	}

	private void DelayShowSavePanel()
	{
		transform.Find("tl/SaveDesign").gameObject.SetActive(true);
	}

	/// <summary>
	/// Mirror of ChangeTo2DEditMode. It restores the 3D controls, sets ceiling lights to 1 and
	/// hides the save panel after 0.5 s.
	/// </summary>
	private void ChangeTo3DDesignMode()
	{
		is2DEditMode = false;

		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE));

		transform.Find("tr/Node_Chain").gameObject.SetActive(true);
		transform.Find("tr/Node_Mode_New").gameObject.SetActive(true);
		transform.Find("tr/Btn_Mode_New").gameObject.SetActive(true);

		transform.Find("tr/Btn_Render").gameObject.SetActive(true);
		transform.Find("tr/Btn_Furniture").gameObject.SetActive(false);

		Light[] lights = GameObject.Find("ceilings").GetComponentsInChildren<Light>();
		for(int i=0;i<lights.Length;i++)
		{
			lights[i].intensity = 1f;
		}

		if(IsInvoking("DelayShowSavePanel"))
		{
			CancelInvoke("DelayShowSavePanel");
		}
		if(IsInvoking("DelayHideSavePanel"))
		{
			CancelInvoke("DelayHideSavePanel");
		}
		Invoke("DelayHideSavePanel",0.5f);
	}

	private void DelayHideSavePanel()
	{
		transform.Find("tl/SaveDesign").gameObject.SetActive(false);
	}

	/// <summary>
	/// With more than one recorded step, it queues a save/don't-save prompt that carries
	/// actionAfter. Otherwise actionAfter runs at once with true.
	/// </summary>
	private void CheckNeedToSaveDesign(System.Action<bool> actionAfter)
	{
		bool isNeedSave = SaveManager.GetInstance.GetNowMaxStepCount()>1;
		if(isNeedSave)
		{
			WarningManager.errors.Add(new WarningModel("是否将更改保存到方案中？",SureToSaveDesign,SureNotToSaveDesign,-1f,"保存","不保存",actionAfter));
		}
		else
		{
			actionAfter.Invoke(true);
		}
	}
	
	private void SureNotToSaveDesign(System.Action<bool> action)
	{
		action.Invoke(false);
	}
	
	/// <summary>
	/// Invokes the action right after the save request is sent, not when the response arrives.
	/// </summary>
	private void SureToSaveDesign(System.Action<bool> action)
	{
		Debug.Log("确认保存方案");
		OnButtonClick_save(null);
		action.Invoke(true);
	}

	/// <summary>
	/// Posts HIDE_UI_LAYER only when coming from another render mode, so the Start call and
	/// repeated presses do not hide the panels. It clears the room selection, restores the overhead
	/// camera, sends CONTROLMODE_CHANGE without a renderMode parameter, and hides the draggable
	/// figure and the small map.
	/// </summary>
	void OnButtonClick_overlook(GameObject go)
	{
		if(RenderMode != 2)
		{
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));
		}
		RenderMode = 2;
		SelectedRoomID = string.Empty;
		//充满的话，调用3D开头方法（用于初始化3D开头界面。）
		OnButtonClick_3d(null);


		Dictionary<string,string> _params = new Dictionary<string, string>();
		_params.Add("mode","overlook");
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CONTROLMODE_CHANGE, _params));

		HideDragSmallPerson();
		HideSmallMap();
	}

	//关闭未必驱逐小人拖放。
	private void HideDragSmallPerson()
	{
		GameObject cameraController = GameObject.Find("CameraController");
		CameraController cc = cameraController.transform.Find("Main Camera").GetComponent<CameraController>();
		cc.m_smallPerson.GetComponentInChildren<SpriteRenderer>().enabled = false;
		cc.m_smallPerson.GetComponentInChildren<BillBoardScript>().enabled = true;
		cc.m_smallPerson.GetComponent<DragSmallPerson>().enabled = false;
	}
	
	/// <summary>
	/// Fits the room into the map. With a room of 20 × 10 and aspect 2, max(20, 10 × 2) + 5 = 25
	/// and orthographicSize = 25 / 2 × 0.5 = 6.25. That gives a view 12.5 high and 25 wide,
	/// covering the 20-wide room with a margin.
	/// </summary>
	private void ShowSmallMap()
	{
		if(mapCamera)
		{
			mapCamera.gameObject.SetActive(true);
			mapCameraBg.gameObject.SetActive(true);
			float deltaSize = 5;
			Vector2 size = Camera.main.GetComponent<CameraController>().GetNowViewRoomSize();
			float targetOrthoSize = Mathf.Max(size.x,size.y*mapCamera.aspect)+deltaSize;
			mapCamera.orthographicSize = targetOrthoSize/mapCamera.aspect*0.5f;
		}
	}
	
	private void HideSmallMap()
	{
		if(mapCamera)
		{
			mapCamera.gameObject.SetActive(false);
			mapCameraBg.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Does nothing without an assigned map camera; otherwise it hides the UI layer before asking
	/// for the map camera.
	/// </summary>
	void OnButtonClick_openBigMap(GameObject go)
	{
		Debug.Log("打开大地图");
		if(mapCamera)
		{
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER));
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.OPEN_MAP_CAMERA));
		}
	}

	/// <summary>
	/// Ignored while already walking. It selects the first room in dictionary enumeration order and
	/// reuses the floor lookup of the room list. Any further switch is left to
	/// CheckClickGroundForce. With no rooms, the selection keeps its previous value.
	/// </summary>
	void OnButtonClick_panorama(GameObject go)
	{
		if(RenderMode == 0)
		{
			return;
		}
		foreach(string key in CreateWorld.worldRoomFuncNameDic.Keys)
		{
			SelectedRoomID = key;
			break;
		}
		GameObject floor = null;
		GameObject floors = GameObject.Find("floors");
		for(int i=0;i<floors.transform.childCount;i++)
		{
			Transform tran = floors.transform.GetChild(i);
			if(tran.name.Substring(tran.name.IndexOf("-")+1) == SelectedRoomID)
			{
				floor = tran.gameObject;
				break;
			}
		}
		if(floor)
		{
			GameObject cameraController = GameObject.Find("CameraController");
			CameraController cc = cameraController.transform.Find("Main Camera").GetComponent<CameraController>();
			cc.CheckClickGroundForce(floor);
		}
	}

	//开启小人拖放。
	private void ShowDragSmallPerson()
	{
		GameObject cameraController = GameObject.Find("CameraController");
		CameraController cc = cameraController.transform.Find("Main Camera").GetComponent<CameraController>();
		cc.m_smallPerson.GetComponentInChildren<SpriteRenderer>().enabled = true;
		DragSmallPerson ds = cc.m_smallPerson.GetComponent<DragSmallPerson>();
		ds.enabled = true;
		float height = 4;
		ds.height = height;
		cc.m_smallPerson.GetComponentInChildren<BillBoardScript>().enabled = false;
		cc.m_smallPerson.transform.GetChild(0).rotation = Quaternion.Euler(-90,0,0);

		//设定smallPerson的位置。在中心点射线（地面高height）处地点。
		Vector3 pos = cc.GetNowViewCenter();
		//判断当前位置是否可通行，若不可通行，在中心点以0.02为角度单位，2为远度单位寻找通行坐标点
		if(!ds.CheckCanMove(new Vector2(pos.x,pos.z)))
		{
			// When the view centre is blocked, rings of radius 0, 2, 4 and so on up to the larger
			// room side are searched. Each ring is sampled every 0.02 rad, about 315 points, and
			// the first passable point is taken. When none is found, the figure stays at the
			// centre. The y coordinate is always forced to height.
			float ss = Mathf.Max(cc.GetNowViewRoomSize().x,cc.GetNowViewRoomSize().y);
			for(float r=0;r<ss;r+=2)
			{
				bool go_out = false;
				for(float i=0;i<2*Mathf.PI;i+=0.02f)
				{
					Vector2 nPos = new Vector2(pos.x+r*Mathf.Cos(i),pos.z+r*Mathf.Sin(i));
					if(ds.CheckCanMove(new Vector2(nPos.x,nPos.y)))
					{
						pos = new Vector3(nPos.x,pos.y,nPos.y);
						go_out = true;
						break;
					}
				}
				if(go_out)
				{
					break;
				}
			}
		}
		
		cc.m_smallPerson.transform.position = new Vector3(pos.x,height,pos.z);
	}

	/// <summary>
	/// When RenderMode is 1 and no room is selected, a one-second warning is shown and rendering
	/// stops; otherwise the flash plays and the render window opens.
	/// </summary>
	void OnButtonClick_render(GameObject go)
	{
		Debug.Log("渲染按钮");
		if(RenderMode == 1 && SelectedRoomID == string.Empty)
		{
			WarningManager.errors.Add(new WarningModel("请把标记放置在房间中!",null,null,1));
			return;
		}
		StartCoroutine(TakeAPhoto());
	}

	/// <summary>
	/// Shows the cover for 0.2 s and fades its alpha to 0 over 0.2 s. After hiding it, alpha is set
	/// back to 1 instantly so the next show starts opaque. The render window opens last.
	/// </summary>
	IEnumerator TakeAPhoto()
	{
		loadingCover.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		Image white = loadingCover.GetComponent<Image>();
		white.CrossFadeAlpha(0,0.2f,true);
		yield return new WaitForSeconds(0.2f);
		loadingCover.gameObject.SetActive(false);
		white.CrossFadeAlpha(1,0,true);
		PopupManager.ShowWindow("RenderWindow");
	}

	/// <summary>
	/// Resets scale to 1 before starting, so a second press during a running animation does not
	/// take the shrunken scale as its base.
	/// </summary>
	private void ButtonAnimation(GameObject go)
	{
		go.transform.localScale = new Vector3(1,1,1);
		StartCoroutine(ButtonScaleAnimation(go));
	}

	/// <summary>
	/// Steps in fixed updates. lerp rises from 0 to 1 over 0.1 s, shrinking the object to 90%. The
	/// loop exits once time passes 0.1, before PingPong would turn back, and the original scale is
	/// restored in one step.
	/// </summary>
	private IEnumerator ButtonScaleAnimation(GameObject go)
	{
		float time = 0;
		float scaleX = go.transform.localScale.x;
		float scaleY = go.transform.localScale.y;
		float scaleZ = go.transform.localScale.z;
		while(true)
		{
			float lerp = Mathf.PingPong(time,0.1f)/0.1f;
			go.transform.localScale = Vector3.Lerp(new Vector3(scaleX,scaleY,scaleZ),new Vector3(0.9f*scaleX,0.9f*scaleY,0.9f*scaleZ),lerp);
			yield return new WaitForFixedUpdate();

			time += Time.fixedDeltaTime;

			if(time>0.1f)
			{
				go.transform.localScale = new Vector3(scaleX,scaleY,scaleZ);
				yield break;
			}
		}
	}

	void OnButtonClick_furniture(GameObject go)
	{
		Debug.Log("点击到家具按钮");
		PopupManager.ShowWindow("ItemListWindow");
	}

	/// <summary>
	/// In 3D, a press from the walking view only returns to overhead and stops; a press from
	/// overhead goes on to the save check. In 2D edit, it goes straight to the save check. The save
	/// callback ignores its bool, so both answers leave the scene.
	/// </summary>
	public void OnButtonClick_back(GameObject go)
	{
		if(!is2DEditMode)
		{
			bool need_reset_render = false;
			if(btn_panorama.isOn)
			{
				need_reset_render = true;
				btn_panorama.isOn = false;
			}
			btn_overlook.isOn = true;
			OnButtonClick_overlook(null);
			if(need_reset_render)
			{
				return;
			}
		}
		CheckNeedToSaveDesign(delegate(bool a){
			DealOperation_BackToMain();
		});
	}

	/// <summary>
	/// Leaves 2D edit through the overhead view and closes any open panel. Each flag is forced to
	/// false after its toggle call. Furniture is deselected before the delayed teardown starts.
	/// </summary>
	private void DealOperation_BackToMain()
	{
		if(is2DEditMode)
		{
			OnButtonClick_overlook(null);
		}
		if(shrink1)
		{
			OnButtonClick_openMode2(btn_mode.gameObject);
			shrink1 = false;
		}
		if(shrink2)
		{
			OnButtonClick_openSelectRoom(btn_selectRoom.gameObject);
			shrink2 = false;
		}
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE));

		StartCoroutine(DelayBackToMain());
	}
	void MemoryFree()
	{
		loadingCover.gameObject.SetActive(true);

		CreateWorld.CleanWorldResource();
	}

	/// <summary>
	/// Shows the cover and frees the world, then waits 0.1 s before unloading unused assets and
	/// forcing a collection. A further 0.4 s later it calls Android_ButtonAction on the current
	/// Android activity; AndroidJavaClass only works in an Android player.
	/// </summary>
	IEnumerator DelayBackToMain()
	{
		MemoryFree();
		yield return new WaitForSeconds(0.1f);
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		yield return new WaitForSeconds(0.4f);
		
		using(AndroidJavaClass jc = new AndroidJavaClass("com.cytevio.cy.jz.u3d.U3dActivity"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("Android_ButtonAction", "Back To Main");
			}
		}
	}

	/// <summary>
	/// Set in Awake; the static members reach the scene objects through it.
	/// </summary>
	static UILogic thiz;
	/// <summary>
	/// Does nothing before Awake or after the instance is destroyed, because a destroyed object
	/// compares false.
	/// </summary>
	public static void ForceExitGame()
	{
		if(thiz)
		{
			thiz.ExitGame();
		}
	}
	/// <summary>
	/// is2DMode is true only in the walking view (not 2D edit, panorama on). In that case the
	/// toggles are reset and the overhead view is restored before teardown. No save prompt is shown
	/// on this path, unlike the back button.
	/// </summary>
	void ExitGame()
	{
		bool is2DMode = false;
		if(!is2DEditMode && btn_panorama.isOn)
		{
			is2DMode = true;
		}
		if(!is2DMode)
		{
			DealOperation_BackToMain();
		}
		else
		{
			btn_panorama.isOn = false;
			btn_overlook.isOn = true;
			OnButtonClick_overlook(null);
			DealOperation_BackToMain();
		}
	}

	/// <summary>
	/// Wires the five buttons of the furniture menu under "tm/Image" to delete, copy, mirror,
	/// replace and detail.
	/// </summary>
	void Set2DEditModeFunction()
	{
		Button btn_delete = transform.Find("tm/Image/btn1").GetComponent<Button>();
		Button btn_copy = transform.Find("tm/Image/btn2").GetComponent<Button>();
		Button btn_mirror = transform.Find("tm/Image/btn3").GetComponent<Button>();
		Button btn_replace = transform.Find("tm/Image/btn4").GetComponent<Button>();
		Button btn_detail = transform.Find("tm/Image/btn5").GetComponent<Button>();

		EventTriggerListener.Get(btn_delete.gameObject).onClick = OnButtonClick_2dEdit_deleteFurn;
		EventTriggerListener.Get(btn_copy.gameObject).onClick = OnButtonClick_2dEdit_copyFurn;
		EventTriggerListener.Get(btn_mirror.gameObject).onClick = OnButtonClick_2dEdit_mirrorImageFurn;
		EventTriggerListener.Get(btn_replace.gameObject).onClick = OnButtonClick_2dEdit_replaceFurn;
		EventTriggerListener.Get(btn_detail.gameObject).onClick = OnButtonClick_2dEdit_detailFurn;
	}

	/// <summary>
	/// Deletion only happens after the user confirms the queued prompt.
	/// </summary>
	void OnButtonClick_2dEdit_deleteFurn(GameObject go)
	{
		Debug.Log("删除");
		WarningManager.errors.Add(new WarningModel("是否确定删除该家具? ",SureToDelete,CancelDelete,-1f,"确定","取消"));
	}

	/// <summary>
	/// Records the piece's state, deselects it and deactivates the object without destroying it, so
	/// the recorded Furniture reference stays valid. A Remove step is recorded afterwards.
	/// </summary>
	void SureToDelete(System.Action<bool> action)
	{
		Debug.Log("执行删除");
		if(m_selectFurniture)
		{
			Furniture furn = m_selectFurniture;
			SaveManager.GetInstance.RecordCanvasStep(furn,false,SaveManager.SaveType.Furniture);
			NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE));
			furn.enabled = false;
			furn.gameObject.SetActive(false);
			SaveManager.GetInstance.RecordCanvasStep(furn,false,SaveManager.SaveType.Remove);
		}
	}

	void CancelDelete(System.Action<bool> action)
	{
		Debug.Log("取消删除");
	}

	/// <summary>
	/// The size is captured before cloning. The clone stays at the original position under
	/// "models", and the original is the one moved 1 unit along +x: from (3,0,5), the clone stays
	/// there and the original goes to (4,0,5). Each step group records the state once before and
	/// once after the move.
	/// </summary>
	void OnButtonClick_2dEdit_copyFurn(GameObject go)
	{
		Debug.Log("复制");
		if(m_selectFurniture)
		{
			Vector2 size = m_selectFurniture.GetFurnitureSize();
			float textSizeX = size.x;
			float textSizeY = size.y;
			GameObject newFurniture = GameObject.Instantiate(m_selectFurniture.gameObject);
			GameObject container = GameObject.Find("models");
			newFurniture.transform.parent = container.transform;
			newFurniture.transform.position = m_selectFurniture.transform.position;
			newFurniture.GetComponent<Furniture>().ResetWhenCopy(textSizeX,textSizeY);

			SaveManager.GetInstance.RecordCanvasStep("groupBegin");
			SaveManager.GetInstance.RecordCanvasStep(newFurniture.GetComponent<Furniture>(),true,SaveManager.SaveType.Remove);
			SaveManager.GetInstance.RecordCanvasStep(m_selectFurniture,true,SaveManager.SaveType.Furniture);
			SaveManager.GetInstance.RecordCanvasStep("groupEnd");
			m_selectFurniture.transform.position = m_selectFurniture.transform.position+new Vector3(1,0,0);
			m_selectFurniture.AdjuestRule();
			SaveManager.GetInstance.RecordCanvasStep("groupBegin");
			SaveManager.GetInstance.RecordCanvasStep(newFurniture.GetComponent<Furniture>(),true,SaveManager.SaveType.Furniture);
			SaveManager.GetInstance.RecordCanvasStep(m_selectFurniture,true,SaveManager.SaveType.Furniture);
			SaveManager.GetInstance.RecordCanvasStep("groupEnd");
		}
	}

	/// <summary>
	/// Negating the x scale mirrors the piece, so mirroring twice restores it. The state is
	/// recorded before and after. IsChosen is set to true so the piece stays selected.
	/// </summary>
	void OnButtonClick_2dEdit_mirrorImageFurn(GameObject go)
	{
		Debug.Log("镜像");
		if(m_selectFurniture)
		{
			SaveManager.GetInstance.RecordCanvasStep(m_selectFurniture,false,SaveManager.SaveType.Furniture);
			//宽度变为相反数。
			float ow = m_selectFurniture.transform.localScale.x;
			float oh = m_selectFurniture.transform.localScale.y;
			float od = m_selectFurniture.transform.localScale.z;
			m_selectFurniture.transform.localScale = new Vector3(-ow,oh,od);
			m_selectFurniture.IsChosen = true;
			SaveManager.GetInstance.RecordCanvasStep(m_selectFurniture,false,SaveManager.SaveType.Furniture);
		}
	}

	/// <summary>
	/// Opens the item list with the selected piece's item number and id.
	/// </summary>
	void OnButtonClick_2dEdit_replaceFurn(GameObject go)
	{
		Debug.Log("替换");
		if(m_selectFurniture)
		{
			PopupManager.ShowWindow("ItemListWindow",m_selectFurniture.ItemNo,m_selectFurniture.ID);
		}
	}

	/// <summary>
	/// Opens the detail window for the selected item, passing "false" as its third argument.
	/// </summary>
	void OnButtonClick_2dEdit_detailFurn(GameObject go)
	{
		Debug.Log("详情");
		if(m_selectFurniture)
		{
			PopupManager.ShowWindow("ItemDetailWindow",m_selectFurniture.ItemNo,"false");
		}
	}

	/// <summary>
	/// The undo and redo button colours change only through the SAVE_MANAGER_STEP_INDEX_CHANGE
	/// handler.
	/// </summary>
	void OnButtonClick_drawBackward(GameObject go)
	{
		Debug.Log("编辑撤销");
		SaveManager.GetInstance.RecordStepBackward();
	}

	void OnButtonClick_drawForward(GameObject go)
	{
		Debug.Log("编辑恢复");
		SaveManager.GetInstance.RecordStepForward();
	}

	/// <summary>
	/// Serializes the current scene to JSON, DES-encrypts it and posts it with the design number. A
	/// save counts as successful only when the response's data.no equals the number that was sent.
	/// </summary>
	void OnButtonClick_save(GameObject go)
	{
		Debug.Log("保存编辑");
		string oldjson = CreateWorld.worldJsonString;
		Debug.Log("设计数据修改前："+oldjson);
		string newjson = CreateWorld.GetNowSceneWorldJsonData();
		Debug.Log("设计数据修改后："+newjson);
		Dictionary<string, object> postData = new Dictionary<string, object>();
		postData.Add("no",CreateWorld.worldID);
		postData.Add("data",DES.Encrypt(newjson,"DES_KEY_PLACEHOLDER","DES_IV_PLACEHOLDER"));
		NetManager.SendHttpRequest("http://design-service.example/deco/design/save/",postData,delegate(NetManager.HttpData data){

			JsonData rspJson = JsonMapper.ToObject(data.resp.DataAsText);
			string no = rspJson["data"]["no"].ValueAsString();
			Debug.Log("设计数据保存成功 no = "+no);
			if(no == postData["no"] as string)
			{
				SaveDesignSuccess(newjson);
			}
		});
	}

	/// <summary>
	/// Shows a one-second confirmation and makes the saved JSON the new world data. SaveManager's
	/// first step is rebuilt from it before the scene's model memory data is refreshed.
	/// </summary>
	private void SaveDesignSuccess(string newjson)
	{
		WarningManager.errors.Add(new WarningModel("保存成功",null,null,1));
		CreateWorld.worldJsonString = newjson;
		SaveManager.GetInstance.RecordFirstStepByJson(JsonMapper.ToObject(newjson));
		
		
		CreateWorld.RefreshSceneModelMemoryData();
	}
}
