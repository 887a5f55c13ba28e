/*
 * Builds a 3D floor-plan scene and a 2D plan view from a design JSON fetched over HTTP, and writes
 * the edited furniture back into that JSON. RefreshWorld resets shared state and starts
 * CleanWorld, which tears down the layer objects and then runs ReCreateWorld. That coroutine
 * fetches the design, maps item numbers to asset numbers, detects closed room polygons, and builds
 * floors, walls, ceilings, doors and furniture in that order, waiting for wwwDic to empty between
 * stages. Asset files arrive through LoadFileToDo, from a local folder or a WWW download cached to
 * disk, and parsed models are cached in modelCache and cloned. Update turns pending downloads and
 * the furniture counters into the progress bar, and nowRefreshWorldTimes lets work started for an
 * older world discard itself.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One instance is expected in the scene: Awake stores it in thiz, and the static entry points
/// CleanWorldResource, RefreshWorldAgain, CreateFurniture and RefreshSceneModelMemoryData all work
/// through that instance.
/// </summary>
public class CreateWorld : MonoBehaviour {

	/// <summary>
	/// Assigned only when RefreshWorld receives a non-null id, so after RefreshWorld(null) clears
	/// the scene, RefreshWorldAgain still reloads the last design.
	/// </summary>
	public static string worldID = string.Empty;			//当前正在创建的世界的编码
	/// <summary>
	/// Holds the design's "data" object as SimpleJSON text, or "{}" when that object is empty. It
	/// is set empty when the fetch returns no data. GetNowSceneWorldJsonData uses it as the base
	/// that it patches with the scene's furniture.
	/// </summary>
	public static string worldJsonString = string.Empty;		//当前正在创建的世界的数据
	/// <summary>
	/// CreateFloors fills this with each room name mapped to its tag, or "未命名" when the tag is
	/// missing, and StopLoadingAndReset clears it. Dictionary.Add throws on a duplicate room name,
	/// which stops the ReCreateWorld coroutine at the floor stage.
	/// </summary>
	public static Dictionary<string,string> worldRoomFuncNameDic = new Dictionary<string,string> (); //记录所有房间的功能名(目前用于阳台和露台的隐藏不透明问题)
	/// <summary>
	/// ReCreateWorld replaces this with the CheckRoomByWalls result and reverses each polygon's
	/// point order. IndexOfJsonDataInWhichRooms returns -1, so the floor, ceiling and wall builders
	/// read room points from the JSON rather than from this list.
	/// </summary>
	public static List<List<Vector2>> worldRoomAllClosePoints = new List<List<Vector2>> ();	//房间凸包检测结果,为处理交叉房间(目前用于阳台里插入飘窗的问题,但后面可能相互配合着处理花房与花房之间不规则边的显示问题)

	/// <summary>
	/// In metres: the chosen settings value in centimetres times 0.01, or 0.28 when no setting is
	/// present.
	/// </summary>
	public static float worldStoreyHeight;					//储存当前世界的层高属性(以settings里的wallHeight为主)

	public GameObject loadingCover;  		//Loading的界面

	/// <summary>
	/// Set in Awake; the static methods reach instance state through it.
	/// </summary>
	private static CreateWorld thiz;
	/// <summary>
	/// Incremented on every reset. CreateLocalObj captures the value before a background parse and
	/// compares it on the main thread, so a model finished for an older world is destroyed instead
	/// of being placed.
	/// </summary>
	private static int nowRefreshWorldTimes = 0;		//该字段主要用于解决协程产生BUG的问题
	
	/// <summary>
	/// Created in Start as root objects named "floors", "ceilings", "walls", "doors", "models" and
	/// "clone pool". Other code finds them by name ("models", "walls/wall-ID") and branches on
	/// layer.name, so the names must not change.
	/// </summary>
	private GameObject floorLayer;		
	private GameObject ceilingLayer;
	private GameObject wallLayer;
	private GameObject doorLayer;
	private GameObject modelLayer;
	private GameObject clonePool;

	//材质配置
	public Material floorMaterial;
	public Material ceilingMaterial;
	/// <summary>
	/// CreateForwardWallPart and CreateBackwardWallPart pick among the four wall materials: "in"
	/// when that side borders a known room, "out" otherwise, and the OneFace variant when the wall
	/// gets one-sided treatment.
	/// </summary>
	public Material inWallMaterial;
	public Material inWallMaterial_OneFace;
	public Material outWallMaterial;
	public Material outWallMaterial_OneFace;

	//进度条
	public Text initProgressLabel;
	public Image initProgressImage;
	public Text ProgressTipLabel;
	/// <summary>
	/// Its parent object is shown by ShowLoadingSliderAndTips and hidden by
	/// HideLoadingSliderAndTips. In the download branch of Update its value only moves upward.
	/// </summary>
	public Slider downloadProgressSlider;
	
	/// <summary>
	/// Every structure vertex sits this far above y = 0. GetNowSceneWorldJsonData subtracts it
	/// again when it writes a furniture height back to JSON.
	/// </summary>
	public static float groundoffsetY = 0.01f;			//房间结构默认往上偏移1厘米,避免与地板重叠
	public Dictionary<string, WWW> wwwDic = new Dictionary<string, WWW>(); 
	/// <summary>
	/// -1 after a reset and 1 once the bar is hidden. Update stops its bookkeeping at 1, and each
	/// rise re-arms the 10-second auto-hide.
	/// </summary>
	private float totalLoadingProgress = -1;

	/// <summary>
	/// Set to the number of models just before CreateFurnitures runs; 0 outside the furniture
	/// stage.
	/// </summary>
	private int maxLoadingFurnitureNum;		//家具最大数量
	/// <summary>
	/// Incremented when CreateLocalObjByCache finishes a furniture object. LoadFileToDo also
	/// increments it when any asset lookup fails while the maximum is above zero, textures
	/// included, so it can pass the maximum; Update's &gt;= test tolerates that.
	/// </summary>
	private int nowLoadingFurnitureNum;		//现在生成出来的家具数量
 
	/// <summary>
	/// Maps an item number to a parsed copy parked at y = -100000 under clonePool. Later requests
	/// for the same item Instantiate this copy instead of parsing the bytes again.
	/// </summary>
	public Dictionary<string,GameObject> modelCache = new Dictionary<string,GameObject>();		//模型模拟缓存(减少下载次数)
	/// <summary>
	/// Set true when a parse starts, and removed only by RefreshSceneModelMemoryData or a full
	/// clean. While it is true and no cache entry exists, further requests wait in
	/// CreateLocalObjUseCoroutine.
	/// </summary>
	public Dictionary<string,bool> modelIsParser = new Dictionary<string,bool>();			//标记模型是否正在解析中,避免重复解析造成资源浪费

	/// <summary>
	/// Set at the end of ReCreateWorld. Update's finishing branch runs only while this is true and
	/// no download is pending.
	/// </summary>
	private bool initFinish = false;
	/// <summary>
	/// LoadSelfFileToDo moves it from 0 to 1 and raises the mobile-data prompt. StartDownload sets
	/// 3 and DestoryDownload sets 2. Only the first download seen while the flag is 0 raises the
	/// prompt; the others wait while it is 1.
	/// </summary>
	public int stopDownloadFlag = 0;

	// 0 = 为初始且未操作状态
	// 1 = 为暂时阻塞状态
	// 2 = 关闭
	// 3 = 允许下载状态

	private Dictionary<NotifyType,EventListenerDelegate> listener = new Dictionary<NotifyType, EventListenerDelegate>();

	/// <summary>
	/// Stores the instance, fixes landscape orientation and initialises Loom. It then seeds
	/// SelfPlayerPrefs with fixed item-number to asset-number pairs. The door, sill, ceiling, wall,
	/// skirting and floor defaults used later are among these keys, and the asset-number request in
	/// ReCreateWorld can overwrite any of them.
	/// </summary>
	void Awake () {
		thiz = this;
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		// Runs before any furniture parse hands work to Loom.MyRunAsync or Loom.QueueOnMainThread.
		Loom.Initialize();			//初始化loom多线程

		//默认编号与资源编号的对应关系
		SelfPlayerPrefs.GetInstance.SetString ("01ca25266d1a11e7b62200163e0e72dc", "252c436a711f11e7b60300163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("c9c9418c6d1b11e79f8200163e0e72dc", "35c9108e712111e790be00163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("4c6f640a6d1611e79f8200163e0e72dc", "dafa2e2a781611e7850100163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("8cd725966d1611e79f8200163e0e72dc", "88a4e114781711e7850100163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("bf954ad06d1611e7b62200163e0e72dc", "19f92fa6781a11e7996c00163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("f2c36fc26d1b11e7b62200163e0e72dc", "d39232eaa1a611e7b49500163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("3621f4d66d2711e79f8200163e0e72dc", "84bba8a6781911e7996c00163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("292827e66d1811e79f8200163e0e72dc", "5f85d720781c11e7850100163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("223e41266d1e11e79f8200163e0e72dc", "223e41266d1e11e79f8200163e0e72dc");
		SelfPlayerPrefs.GetInstance.SetString ("bed1e5706d1811e7b62200163e0e72dc", "bed1e5706d1811e7b62200163e0e72dc");
	}

	//初始化[这个阶段窗口和系统已建立]
	void Start () {

		//创建图层
		floorLayer = new GameObject ("floors");
		ceilingLayer = new GameObject ("ceilings");
		wallLayer = new GameObject ("walls");
		doorLayer = new GameObject ("doors");
		modelLayer = new GameObject ("models");
		clonePool = new GameObject ("clone pool");

		// The design number comes from the hosting Android activity. RefreshWorld rebuilds only
		// when that number is non-null.
		string roomid = null;
		using (AndroidJavaClass jclass = new AndroidJavaClass ("com.cytevio.cy.jz.u3d.U3dActivity")) {
			using (AndroidJavaObject jobj = jclass.GetStatic<AndroidJavaObject> ("currentActivity")) {
				roomid = jobj.Call<string> ("Android_GetNowDesignID");
			}
		}

		// Logs only whether a token is stored, never the token itself.
		Debug.Log ("User-Token = " + (string.IsNullOrEmpty (SelfPlayerPrefs.GetInstance.GetString ("token")) ? "<empty>" : "<hidden>"));
		Debug.Log ("User-Id = " + SelfPlayerPrefs.GetInstance.GetString ("userId"));

		//房间加载
		RefreshWorld (roomid);

		//注册全局事件
		listener.Add (NotifyType.UNSELECT_ALL_FURNITURE, OnNotificationUNSELECT_ALL_FURNITURE);

		// Each pair in listener is registered here, and OnDestroy removes the same delegate
		// instances, so registration and removal stay matched.
		foreach (var s in listener) {
			NotifacitionCenter.GetInstance.RegisterObserver (s.Key, s.Value);
		}
	}

	//释放[理论可以不做,但为了解决消息绑定多重的问题可以写一写]
	void OnDestroy () {
		// Removes exactly the observers added in Start, so a destroyed instance does not keep
		// receiving UNSELECT_ALL_FURNITURE.
		foreach(var s in listener){
			NotifacitionCenter.GetInstance.RemoveObserver (s.Key,s.Value);
		}
	}

	//取消所有家具的选中
	private void OnNotificationUNSELECT_ALL_FURNITURE(NotifyEvent e){
		// Clears IsChosen on every furniture under the models layer. Children without a Furniture
		// component, such as placeholders, are skipped by the null test.
		for (int i = 0; i < modelLayer.transform.childCount; i++) {
			Furniture furniture = modelLayer.transform.GetChild (i).GetComponent<Furniture> ();
			if (furniture && furniture.IsChosen) {
				furniture.IsChosen = false;
			}
		}

		// The rotation and board helper sprites are parked at y = -10000 and detached only while
		// they hang under some object. Detaching keeps them alive when that furniture is later
		// destroyed. The distance sprite is moved but never re-parented.
		GameObject furnitureRotationSprite = GameObject.Find ("2DFurnitureRotationSprite");
		if (furnitureRotationSprite.transform.parent != null) {
			furnitureRotationSprite.transform.position = new Vector3 (0,-10000,0);
			furnitureRotationSprite.transform.parent = null;
		}
		GameObject furnitureBoardSprite = GameObject.Find ("2DFurnitureBoardSprite");
		if (furnitureBoardSprite.transform.parent != null) {
			furnitureBoardSprite.transform.position = new Vector3 (0,-10000,0);
			furnitureBoardSprite.transform.parent = null;
		}

		GameObject furnitureDistanceSprite = GameObject.Find ("2DFurnitureDistanceSprite");
		furnitureDistanceSprite.transform.position = new Vector3 (0,-10000,0);
	}

	//显示初始化进度
	private void SetInitProgress(float percent){
		// Expects percent in 0 to 1. The label truncates rather than rounds, so 0.456 shows "45%".
		if (initProgressImage != null) {
			initProgressImage.fillAmount = percent;
		}

		if (initProgressLabel != null) {
			// Same truncation: 0.999 shows "99%", and only an exact 1 shows "100%".
			initProgressLabel.text = string.Format("{0}%",(int)(percent * 100));
		}
	}

	//平顺时间百分比
	IEnumerator Progress100Animation(float startPercent = 1){		

		// The default of 1 means "start from totalLoadingProgress". That field is 1 once the bar
		// is hidden, in which case the loop is skipped and the bar is set straight to 100%.
		if (startPercent == 1) {
			startPercent = totalLoadingProgress;
		}

		float nowAvg = startPercent;
		// Each fixed step closes 10% of the remaining gap. Starting from 0.3, the gap 0.7 × 0.9^k
		// drops below 0.01 after 41 steps, and the bar then jumps to exactly 1.
		while (nowAvg < 0.99f) {
			nowAvg = Mathf.Lerp (nowAvg, 1, 0.1f);
			SetInitProgress (nowAvg);
			yield return new WaitForFixedUpdate ();
		}

		SetInitProgress (1);

		yield return new WaitForSeconds (0.2f);

		HideLoadingSliderAndTips ();
	}

	//系统轮转[注意RefreshWorld时状态一定要清]
	void Update () {

		//计算WWW中总下载量
		float nowAvg = 0;
		// Finished or null entries count as a full 1. With one done entry and one at 0.4 progress
		// the sum is 1.4, and the average below is 0.7.
		foreach (var s in wwwDic) {
			WWW www = s.Value;
			if (www == null || www.isDone) {
				nowAvg += 1;
				continue;
			}
			if (!www.isDone) {
				nowAvg += www.progress;
			}
		}

		float gapWWW = 0;
		if (wwwDic.Count > 0) {

			// 下载进度条主逻辑
			float secondLoadingProgress = nowAvg / wwwDic.Count;

			if (ProgressTipLabel != null) {
				ProgressTipLabel.text = string.Format("{0}%",(int)(secondLoadingProgress * 100));
			}

			// Blends 30% download progress with 70% furniture progress. A download average of 0.7
			// with 3 of 10 furniture built gives 0.21 + 0.21 = 0.42. The guard on
			// maxLoadingFurnitureNum avoids dividing by zero before the furniture stage.
			secondLoadingProgress = (secondLoadingProgress * 0.3f) + (maxLoadingFurnitureNum > 0 ? (nowLoadingFurnitureNum * 0.7f)/maxLoadingFurnitureNum : 0);


			gapWWW = secondLoadingProgress;
			// The slider and the init progress only move forward, so a new download joining wwwDic
			// cannot pull the bar back.
			if (downloadProgressSlider.value < secondLoadingProgress) {
				downloadProgressSlider.value = secondLoadingProgress;
				SetInitProgress (secondLoadingProgress);
			}

		//让进度条延迟到达某个条件才隐藏
		}else if(initFinish){

			// Reached only once wwwDic is empty and ReCreateWorld has finished.
			Debug.Log ("initFinish");

			//暂时缓冲状态
			if (stopDownloadFlag == 1) {
				// While the mobile-data prompt is open, progress is frozen and no auto-hide is
				// scheduled.
				return;
			}

			else if (stopDownloadFlag == 2) {
				// After the user declines downloading, the bar is driven straight to 100% and
				// hidden.
				StartCoroutine(Progress100Animation());
			}

			else if (nowLoadingFurnitureNum >= maxLoadingFurnitureNum) {
				// Clearing the tip label is what makes this fire once: on later frames the label
				// is empty and no further animation starts. With a maximum of 0, 0 >= 0 lands
				// here, so the else branch never divides by zero.
				if (ProgressTipLabel != null && ProgressTipLabel.text != string.Empty) {
					ProgressTipLabel.text  = string.Empty;
					Debug.Log ("加载完成");
					StartCoroutine(Progress100Animation());
				}
			}else{
				if (ProgressTipLabel != null) {
					ProgressTipLabel.text  = string.Format("正在创建家具({0}/{1})",nowLoadingFurnitureNum,maxLoadingFurnitureNum);
				}
				// Four of eight furniture built gives 0.3 + 0.35 = 0.65. The 0.3 floor treats all
				// downloads as complete.
				float tempNum = 0.3f + ((float)nowLoadingFurnitureNum * 0.7f)/maxLoadingFurnitureNum;
				downloadProgressSlider.value = tempNum;
				SetInitProgress (tempNum);
				gapWWW = tempNum;
			}
		}

		// Once the bar is full or already hidden, the auto-hide timer is left alone.
		if (gapWWW >= 1 || totalLoadingProgress >= 1) {
			return;
		}

		// Each rise in progress pushes the automatic hide to 10 seconds later, so the bar closes
		// 10 seconds after progress last advanced even if the loading stalls.
		if (totalLoadingProgress < gapWWW) {
			totalLoadingProgress = gapWWW;

			//防止进度条一直不关闭
			if (IsInvoking ("HideLoadingSliderAndTips")) {
				CancelInvoke ("HideLoadingSliderAndTips");
			}

			Debug.Log ("激活自动关闭LoadingSlider");
			// Hides the bar via Invoke on this MonoBehaviour; HideLoadingSliderAndTips cancels any
			// earlier pending call itself.
			Invoke ("HideLoadingSliderAndTips", 10);
		}
	}

	//加载本地文件
	private JsonData LoadData(string filename){
		// Reads the JSON file in the app's files directory for the current package and parses it
		// with LitJson. Returns null when the file does not exist.
		StreamReader sr = null;

		//多渠道包名会不一样
		string packageName = "com.cytevio.jz";
		// The package name is queried at runtime, so the path follows whichever package is
		// actually installed.
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext"))
				{
					packageName = context.Call<string>("getPackageName");
				}
			}
		}

		// Android's per-user data directory for the app, with a fixed file name.
		string readDataDir = "/data/user/0/" + packageName + "/files/unity3d_use_data.json";		//配置存储文件路径

		if (File.Exists (readDataDir) == true) {
			sr =  File.OpenText(readDataDir);												//读取配置文件内容
		}else{
			Debug.LogWarning ("Not find files!("+readDataDir+")");
			return null;
		}

		// The whole file is read before parsing; a malformed file makes JsonMapper.ToObject throw
		// to the caller.
		string txt = sr.ReadToEnd();
		sr.Close();
		sr.Dispose();
		sr = null;

		JsonData data = JsonMapper.ToObject(txt);
		return data;
	}

	/// <summary>
	/// Returns the stored design text with its "models" array brought up to date with the scene.
	/// Lengths go from scene metres to design centimetres (×100), scene z is negated into design y,
	/// and scene y minus groundoffsetY becomes design z. Any child of "models" is expected to carry
	/// a Furniture component and, for visible ones, a BoxCollider.
	/// </summary>
	public static string GetNowSceneWorldJsonData(){
		string res = CreateWorld.worldJsonString;

		// SimpleJSON is used here because its nodes can be edited and re-serialised in place.
		var classCD = SimpleJSON.JSON.Parse (res);
		var arrayData = classCD ["models"].AsArray;

		//0.删除已被隐藏(替换掉)的家具数据
		GameObject models = GameObject.Find ("models");
		// Walks backwards so Remove(i) never shifts an entry that is still to be visited.
		// ReplaceFurnitureToScene gives the hidden original a fresh ID and hands the old ID to the
		// replacement, so a replaced item's entry survives this step and is rewritten in the next
		// loop.
		for (int i = arrayData.Count - 1; i >= 0; i--) {
			string pakId1 = (string)arrayData[i] ["name"];
			for (int j = 0; j < models.transform.childCount; j++) {
				GameObject go = models.transform.GetChild (j).gameObject;
				Furniture ft = go.GetComponent<Furniture> ();
				if (ft.ID == pakId1 && !go.activeSelf) {
					arrayData.Remove (i);
					break;
				}
			}
		}

		//1.更新或添加场景中显示的家具
		for (int i = 0; i < models.transform.childCount; i++) {
			GameObject go = models.transform.GetChild (i).gameObject;
			Furniture ft = go.GetComponent<Furniture> ();

			if (go.activeSelf) {
				// The local names map to JSON fields by how CreateLocalObjByCache scales objects.
				// Collider size (2, 2, 2) with scale (0.5, -0.3, 0.4) gives height 1.0, width 0.6
				// and length 0.8, written as width 100, length 60, height 80, scaleX 50, scaleY 30
				// and scaleZ 40.
				Vector3 bounds = go.GetComponent<BoxCollider> ().size;
				float height = Mathf.Abs(bounds.x * go.transform.localScale.x);
				float width = Mathf.Abs(bounds.y * go.transform.localScale.y);
				float length = Mathf.Abs(bounds.z * go.transform.localScale.z);
				float rotationY = go.transform.eulerAngles.y;

				// eulerAngles.y lies in 0..360; folding gives -180..180, so 270 is written as -90.
				if (rotationY > 180) {
					rotationY -= 360;
				}

				//查找已有的家具数据
				bool isFind = false;
				for (int j = 0; j < arrayData.Count; j++) {
					// Matches on the furniture's ID against the entry's "name"; only the first
					// matching entry is updated.
					if (arrayData[j]["name"] == ft.ID) {
						isFind = true;
						arrayData [j] ["name"] = ft.ID;
						arrayData [j] ["scaleX"] = height / bounds.x * 100f;
						arrayData [j] ["scaleY"] = width / bounds.y * 100f;
						arrayData [j] ["scaleZ"] = length / bounds.z * 100f;
						arrayData [j] ["height"] = length * 100f;
						arrayData [j] ["roomName"] = ft.roomName;
						arrayData [j] ["width"] = height * 100f;
						arrayData [j] ["length"] = width * 100f;
						// A negative x scale is how CreateLocalObjByCache applies mirroring, so
						// the sign is read back as the flag.
						arrayData [j] ["mirror"] = go.transform.localScale.x > 0 ? 0 : 1;
						arrayData [j] ["y"] = -go.transform.position.z * 100;
						arrayData [j] ["x"] = go.transform.position.x * 100;
						arrayData [j] ["itemNo"] = ft.ItemNo;
						arrayData [j] ["z"] = (go.transform.position.y - groundoffsetY) * 100;
						arrayData [j] ["rotationZ"] = rotationY;
						break;
					}
				}

				//新添加的家具
				if (!isFind) {
					// Numbers go through InvariantCulture so the decimal separator is a dot
					// whatever the device locale is. roomName goes in as empty text and is
					// assigned through the parsed node on the next lines.
					string jsonTemp = "{\"name\":\"" + ft.ID + "\",\"scaleX\":"+ (height / bounds.x * 100f).ToString (CultureInfo.InvariantCulture) +",\"scaleY\":"+ (width / bounds.y * 100f).ToString (CultureInfo.InvariantCulture) +",\"scaleZ\":"+ (length / bounds.z * 100f).ToString (CultureInfo.InvariantCulture) +",\"height\":"+ (length * 100f).ToString (CultureInfo.InvariantCulture) +",\"roomName\":\"\",\"width\":"+ (height * 100f).ToString (CultureInfo.InvariantCulture) +",\"length\":"+ (width * 100f).ToString (CultureInfo.InvariantCulture) +",\"mirror\":"+ (go.transform.localScale.x > 0 ? 0 : 1) +",\"y\":"+ (-go.transform.position.z * 100).ToString (CultureInfo.InvariantCulture) +",\"x\":"+ (go.transform.position.x * 100).ToString (CultureInfo.InvariantCulture) +",\"itemNo\":\"" + ft.ItemNo + "\",\"z\":"+ ((go.transform.position.y - groundoffsetY)* 100).ToString (CultureInfo.InvariantCulture) +",\"rotationZ\":"+ rotationY.ToString (CultureInfo.InvariantCulture) +"}";
					var cdata = SimpleJSON.JSON.Parse (jsonTemp);
					cdata ["roomName"] = ft.roomName;
					arrayData.Add (cdata);
				}
			}
		}
			
		return classCD.ToString ();
	}

	//刷新模型内存数据
	public static void RefreshSceneModelMemoryData(){
		// Item numbers of the hidden furniture destroyed below. Once filtered, it lists the items
		// no visible furniture still uses.
		List<string> useJsonDatas = new List<string> ();		//记录要被废除的缓存

		GameObject models = GameObject.Find ("models");

		//清除隐藏的家具
		for (int i = models.transform.childCount - 1; i >= 0; i--) {
			// Hidden furniture here is what ReplaceFurnitureToScene left behind.
			GameObject go = models.transform.GetChild (i).gameObject;
			Furniture ft = go.GetComponent<Furniture> ();

			if (!go.activeSelf) {
				useJsonDatas.Add (ft.ItemNo);
				Destroy (go);
			}
		}
			
		//筛选需要清理的缓存
		for (int i = useJsonDatas.Count - 1; i >= 0; i--) {
			// Destroy takes effect only at the end of the frame, so the loop below still sees the
			// objects just destroyed; the activeSelf test keeps them from counting as users. For
			// example, with two chairs of item A and one of them hidden, A is still in use and its
			// cache is kept.
			string ID = useJsonDatas [i];

			bool isFind = false;
			for (int j = 0; j < models.transform.childCount; j++) {
				GameObject go = models.transform.GetChild (j).gameObject;
				Furniture ft = go.GetComponent<Furniture> ();
				if (go.activeSelf && ft.ItemNo == ID) {
					isFind = true;
					break;
				}
			}

			if (isFind) {
				useJsonDatas.RemoveAt (i);
			}
		}

		//销毁对象缓存
		for (int i = useJsonDatas.Count - 1; i >= 0; i--) {
			// An item listed twice, because two hidden copies were destroyed, is harmless: the
			// ContainsKey guards make the second pass a no-op.
			string ID = useJsonDatas [i];
			if (thiz.modelIsParser.ContainsKey (ID)) {
				thiz.modelIsParser.Remove (ID);
			}

			if (thiz.modelCache.ContainsKey (ID)) {
				GameObject cache = thiz.modelCache [ID];
				thiz.modelCache.Remove (ID);
				Destroy (cache);
			}

			TextureCache.GetInstance.CleanModelTexture2D (ID);
		}
	}

	//全清 - 这里完完全全的重建一个世界
	public static void CleanWorldResource(){
		// Tears the world down synchronously, with no loading cover and no delays. Nothing is
		// rebuilt.
		thiz.StopLoadingAndReset ();
		thiz.DestoryObjectAndReleaseSources ();
	}

	//加载 - 重刷一次当前世界的配置
	public static void RefreshWorldAgain(){
		// Deselects first so the helper sprites detach from furniture that is about to be
		// destroyed.
		NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.UNSELECT_ALL_FURNITURE, null, thiz));
		thiz.RefreshWorld (CreateWorld.worldID);
	}

	//停止加载以及状态全清
	private void StopLoadingAndReset(){
		//1.停止掉所有的线程和下载
		Loom.StopAllThread();
		// Coroutines and threads are stopped before wwwDic is cleared, so no running download
		// re-adds an entry afterwards. This also ends any waiting CreateLocalObjUseCoroutine and
		// LoadSelfFileToDo.
		StopAllCoroutines();

		wwwDic.Clear ();
		worldRoomFuncNameDic.Clear ();
		worldRoomAllClosePoints.Clear ();

		//2.主动关闭进度条
		HideLoadingSliderAndTips();

		// Any parse result still queued for the main thread now sees a different count and
		// discards its object.
		nowRefreshWorldTimes += 1;
		initFinish = false;
		
		// HideLoadingSliderAndTips, called above, sets totalLoadingProgress to 1, so these resets
		// must follow it.
		maxLoadingFurnitureNum = 0;
		nowLoadingFurnitureNum = 0;
		totalLoadingProgress = -1;
		stopDownloadFlag = 0;
	}

	//释放对象和资源
	private void DestoryObjectAndReleaseSources(){
		// Only the layers' children are destroyed; the layer roots themselves persist for the next
		// build.
		DestroyAllChildren(ceilingLayer);
		DestroyAllChildren(modelLayer);
		DestroyAllChildren(doorLayer);
		DestroyAllChildren(wallLayer);
		DestroyAllChildren(floorLayer);

		modelCache.Clear ();
		modelIsParser.Clear ();

		// The cached model copies live under clonePool, so destroying its children pairs with
		// clearing modelCache above.
		DestroyAllChildren (thiz.clonePool);

		TextureCache.GetInstance.CleanAllModelTexture2D ();
	}

	//内存不足警告处理
	public void OnNotificationLowMemoryWarning(){
		// Deselects, closes popups, clears the scene without rebuilding (worldID is kept), then
		// queues a warning whose result callback is ExitGame.
		NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.UNSELECT_ALL_FURNITURE, null, this));

		//0.清基本弹窗
		PopupManager.CloseAllWindow();
		//1.清空当前世界
		RefreshWorld (null);

		//2.提示并退出
		WarningManager.errors.Add (new WarningModel ("内存不足！", new WarningResult (ExitGame)));
	}

	private void ExitGame(Action<bool> action){
		// The callback's argument is not used; the game is forced to exit.
		UILogic.ForceExitGame ();
	}

	//内存警告测试
	public static void TestLowMemoryWarning(){
		// The thiz test lets this be called before Awake or after the object is gone.
		if (thiz) {
			thiz.OnNotificationLowMemoryWarning ();
		}
	}

	//加载室内漫游
	public void RefreshWorld(string roomid = null){
		// A null roomid keeps the previous worldID and only clears the scene, because CleanWorld
		// starts a rebuild only for a non-null id.
		Debug.Log ("Unity -> RefreshWorld(" + (roomid == null ? "" : roomid) + ")");

		if (roomid != null) {
			worldID = roomid;
		}

		loadingCover.gameObject.SetActive (true);
		// The reset must come before StartCoroutine, since its StopAllCoroutines would otherwise
		// kill the new CleanWorld too.
		StopLoadingAndReset ();
		
		//加载渐隐
		StartCoroutine (CleanWorld (roomid));
	}

	//清理世界
	IEnumerator CleanWorld(string roomid){
		// Spreads the teardown over short waits so the tip can render, destroys the scene, unloads
		// unused assets and collects garbage, then starts the rebuild as its own coroutine.
		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在清理房间";
		}

		yield return new WaitForSeconds (0.1f);
		DestoryObjectAndReleaseSources ();

		yield return new WaitForSeconds (0.1f);
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
		yield return new WaitForSeconds (0.4f);

		if (roomid != null) {
			StartCoroutine (ReCreateWorld (roomid));
		}

		// The cover is hidden without waiting for the rebuild; ReCreateWorld shows its own
		// progress UI later.
		UILogic.HideAllFunctionButtons ();
		loadingCover.gameObject.SetActive (false);
	}

	//创建点光源
	private void CreatePointLight(GameObject obj, Vector3 pos, Color color, float intensity, float range){
		// Point lights are parented to the given object, so they are destroyed with that layer,
		// and cast no shadows.
		GameObject lightObj = new GameObject ("light");
		lightObj.transform.parent = obj.transform;
		lightObj.transform.position = pos;
		Light light = lightObj.AddComponent<Light> ();
		light.type = LightType.Point;
		light.color = color;
		light.intensity = intensity;
		light.range = range;
		light.shadows = LightShadows.None;
	}

	//获取查询家具资源编号的请求地址
	private string GetHttpRequestURL_itemAssetNo(JsonData data){
		// Builds the asset-number query for every distinct material and item number in rooms,
		// walls, openings and models. It returns an empty string when none is found.
		string fullurl = "http://api.example/deco/item/multiple/?noes=";

		// The Contains checks keep each number once, in first-seen order.
		List<string> itemNos = new List<string>();

		// Per room, the order is ceiling, then floor, then skirting. A first room with ceiling B
		// and floor A, plus walls using A, gives a query ending "B%2CA".
		for (int i = 0; i < data ["rooms"].Count; i++) {
			JsonData ceilingNo = data ["rooms"] [i] ["ceilingMaterialNo"];
			JsonData floorNo = data ["rooms"] [i] ["floorMaterialNo"];
			JsonData skirtingNo = data ["rooms"] [i] ["skirtingMaterialNo"];

			if (ceilingNo != null && !itemNos.Contains (ceilingNo.ValueAsString())) {
				itemNos.Add (ceilingNo.ValueAsString());
			}

			if (floorNo != null && !itemNos.Contains (floorNo.ValueAsString())) {
				itemNos.Add (floorNo.ValueAsString());
			}

			if (skirtingNo != null && !itemNos.Contains (skirtingNo.ValueAsString())) {
				itemNos.Add (skirtingNo.ValueAsString());
			}

		}

		for (int i = 0; i < data ["walls"].Count; i++) {
			JsonData backwardNo = data ["walls"] [i] ["backwardMaterialNo"];
			JsonData forwardNo = data ["walls"] [i] ["forwardMaterialNo"];

			if (backwardNo != null && !itemNos.Contains (backwardNo.ValueAsString())) {
				itemNos.Add (backwardNo.ValueAsString());
			}

			if (forwardNo != null && !itemNos.Contains (forwardNo.ValueAsString())) {
				itemNos.Add (forwardNo.ValueAsString());
			}
		}

		for (int i = 0; i < data ["openings"].Count; i++) {
			JsonData itemNo = data ["openings"] [i] ["itemNo"];
			JsonData materialNo = data ["openings"] [i] ["materialNo"];

			if (itemNo != null && !itemNos.Contains (itemNo.ValueAsString())) {
				itemNos.Add (itemNo.ValueAsString());
			}

			if (materialNo != null && !itemNos.Contains (materialNo.ValueAsString())) {
				itemNos.Add (materialNo.ValueAsString());
			}
		}

		for (int i = 0; i < data ["models"].Count; i++) {
			JsonData itemNo = data ["models"] [i] ["itemNo"];

			if (itemNo != null && !itemNos.Contains (itemNo.ValueAsString())) {
				itemNos.Add (itemNo.ValueAsString());
			}
		}

		for (int i = 0; i < itemNos.Count; i++) {
			if (itemNos [i].Length > 0) {
				fullurl += itemNos [i];
				// "%2C" is a URL-encoded comma separating the numbers. Empty numbers are skipped
				// when the query is built.
				if (i < itemNos.Count - 1) {
					fullurl += "%2C";
				}
			}
		}

		//无信息
		if (itemNos.Count == 0) {
			// Lets ReCreateWorld skip the request when the design references no numbered assets.
			return string.Empty;
		}

		return fullurl;
	}

	//显示进度条
	private void ShowLoadingSliderAndTips(){
		// Resets the slider and the percentage to 0 and hides the top-right back button while
		// loading.
		downloadProgressSlider.transform.parent.gameObject.SetActive (true);
		downloadProgressSlider.value = 0;
		SetInitProgress (0);

		GameObject.Find ("Canvas").transform.Find ("tr/Btn_Back").gameObject.SetActive (false);

		//显示加载提示信息 - 右上角的返回按钮需要手动隐藏
		PopupManager.ShowWindow ("LoadingTipsWindow");
	}

	//隐藏进度条
	private void HideLoadingSliderAndTips(){
		// Cancelling first keeps an earlier auto-hide from firing again after a manual hide.
		if (IsInvoking ("HideLoadingSliderAndTips")) {
			CancelInvoke ("HideLoadingSliderAndTips");
		}

		// Marks the progress as complete so Update stops re-arming the auto-hide.
		totalLoadingProgress = 1;
		downloadProgressSlider.transform.parent.gameObject.SetActive (false);
		GameObject.Find ("Canvas").transform.Find ("tr/Btn_Back").gameObject.SetActive (true);
		PopupManager.CloseWindow ("LoadingTipsWindow");
	}

	//重建世界
	IEnumerator ReCreateWorld(string roomid){
		// Runs the whole build in stages. The order matters: asset numbers must be stored before
		// LoadFileToDo looks them up, and walls must exist before doors register with them.
		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在获取数据";
		}

		Debug.Log ("正在获取数据");

		yield return new WaitForSeconds (0.1f);

		//*************************** 获取设计数据 ***********************

		JsonData data = null;
		string jsonStr = string.Empty;
		bool reqOK = false;
		string cmd = string.Empty;

		if (roomid != null) {
			// For a null roomid, data stays null and the coroutine stops at the check below.
			cmd = string.Concat ("/api/v2/read/data/?no=", roomid);
			
			// The request answers through a callback; the loop below polls reqOK every 0.1 s until
			// it has run.
			NetManager.SendHttpRequest (cmd, null, httpData => {
				jsonStr = httpData.resp.DataAsText;
				// LitJson output feeds the builders, while the same text is parsed again with
				// SimpleJSON below to produce the exportable worldJsonString.
				JsonData retdata = JsonMapper.ToObject (jsonStr);
				data = retdata ["data"];
				reqOK = true;
			});

			while (!reqOK) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		yield return new WaitForSeconds (0.5f);

		//获取数据必要数据不为空
		if (data == null) {
			// A missing "data" field also lands here. The tip asks for valid data and nothing is
			// built.
			CreateWorld.worldJsonString = string.Empty;
			if (ProgressTipLabel != null) {
				ProgressTipLabel.text = "请先获取正确的数据";
			}
			yield break;
		} 

		//解析设计数据
		SimpleJSON.JSONNode jdata = SimpleJSON.JSON.Parse (jsonStr);
		CreateWorld.worldJsonString = jdata ["data"].ToString ();

		// An empty data object raises a warning and stops before any progress UI is shown.
		if (CreateWorld.worldJsonString == "{}") {
			WarningManager.errors.Add (new WarningModel ("找不到该设计数据", null, null, 1f));
			yield break;
		}

		//*************************** 获取家具缓存 ***********************

		//获取itemAssetNo信息
		reqOK = false;
		// Each returned record stores its number-to-asset mapping in SelfPlayerPrefs. Numbers left
		// unmapped make LoadFileToDo skip those assets.
		cmd = GetHttpRequestURL_itemAssetNo(data);
		
		if (cmd.Length > 0) {
			NetManager.SendHttpRequest (cmd, null, _httpData => {
				JsonData _jsonData = JsonMapper.ToObject (_httpData.resp.DataAsText);
				JsonData _data = _jsonData["data"];

				if (_data != null) {
					// Besides the mapping, each record is handed to ItemManager.
					var records = _data["records"].ValueAsArray();
					for(int i = 0 ;i < records.Count;i++){
						string _no = records[i]["no"].ValueAsString();
						string _asset_no = records[i]["asset_no"].ValueAsString();

						SelfPlayerPrefs.GetInstance.SetString(_no,_asset_no);
						ItemManager.GetInstance.RecordItem(records[i]);	//记录家具信息
					}
				}

				reqOK = true;
			});

			while (!reqOK) {
				yield return new WaitForSeconds (0.1f);
			}
		}

		//*************************** 进度条载入 ***********************

		//显示进度条
		ShowLoadingSliderAndTips ();

		//房间检测
		worldRoomAllClosePoints = CheckRoomByWalls (data);
		//顺时针房间文件处理
		for (int i = 0; i < worldRoomAllClosePoints.Count; i++) {
			// Reverses each detected polygon's point order.
			worldRoomAllClosePoints [i].Reverse ();
		}

		//记录初始设计数据
		SaveManager.GetInstance.RecordFirstStepByJson(data);

		//*************************** 正式加载 ***********************

		//通知隐藏UI层
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER, null, this));

		// The floor layer sits at 0 while floors are built; it is lowered afterwards.
		floorLayer.transform.position = new Vector3 (0,0,0);
		
		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在创建地板";
		}

		yield return new WaitForSeconds (0.1f);

		//创建地板
		float minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;

		// The bounds come back in design orientation: x, then design y (not negated), then max x
		// and max design y.
		Vector4 xz = CreateFloors (data);
		minX = xz.x;
		minZ = xz.y;
		maxX = xz.z;
		maxZ = xz.w;

		// Design y maps to scene -z, hence the negation. Bounds x 0..8 and y 0..6 give centre (4,
		// 0.01, -3), width 8 and height 6.
		Vector3 viewCenter = new Vector3 ((minX + maxX) / 2, groundoffsetY, -(minZ + maxZ) / 2);

		Dictionary<string,string> notifyData = new Dictionary<string, string> ();
		notifyData.Add ("x", viewCenter.x.ToString());
		notifyData.Add ("y", viewCenter.y.ToString());
		notifyData.Add ("z", viewCenter.z.ToString());
		notifyData.Add ("width", (maxX - minX).ToString());
		notifyData.Add ("height", (maxZ - minZ).ToString());
		// Listeners receive the plan's centre and size as strings.
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.FOCUS_WORLD_CENTER, notifyData, this));

		// Floor vertices sit at y = 0.01, so this shift puts the floor surfaces at world y = 0.
		floorLayer.transform.position = new Vector3 (0,-0.01f,0);

		//灯光
		
		float lightCameraRadius = 6f;
		for (int i = 0; i < 4; i++) {
			float LookAngle = (45 + 90 * i) * Mathf.PI / 180.0f;
			// A pitch of atan(1/√2), about 35.26°, points along a cube diagonal. With radius 6
			// each light sits about 3.46 above the centre and 3.46 out along x and z, toward the
			// four diagonal corners.
			float InitPitch = Mathf.Atan2(1.0f, Mathf.Sqrt(2.0f));

			float nowX = lightCameraRadius * Mathf.Cos(InitPitch) * Mathf.Cos(LookAngle);
			float nowY = lightCameraRadius * Mathf.Sin(InitPitch);
			float nowZ = lightCameraRadius * Mathf.Cos(InitPitch) * Mathf.Sin(LookAngle);
			Vector3 point = new Vector3(viewCenter.x + nowX,viewCenter.y + nowY,viewCenter.z + nowZ);

			Color c = new Color(1, 0.95686275f, 0.8392157f);
			float intensity = 1f;
			float range = 10f;
			CreatePointLight(ceilingLayer,point, c, intensity, range);
		}

        yield return new WaitForSeconds(0.5f);
        // The 2D view starts once the floors and lights exist.
        NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.START_WITH_2D, null, this));

        // Waits for the floor textures to finish downloading before starting walls.
        while (wwwDic.Count > 0) {
			yield return new WaitForSeconds (0.1f);
		}

		//创建墙体
		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在创建墙壁";
		}
		yield return new WaitForSeconds (0.1f);

		// Builds all wall meshes and colliders; the doors stage later finds walls by their
		// "wall-ID" names.
		CreateWalls (data);

		//层高(settings优先于setting, wallHeight优先于storeyHeight)
		float storeyHeight = 0.28f;
		// Later checks override earlier ones. With setting.wallHeight 280 and
		// settings.storeyHeight 300 the result is 3.0 m, because the settings block is read last.
		if (data ["setting"] != null) {
			if (data ["setting"] ["storeyHeight"] != null) {
				storeyHeight = data ["setting"] ["storeyHeight"].ValueAsFloat () * 0.01f;
			}
			if (data ["setting"] ["wallHeight"] != null) {
				storeyHeight = data ["setting"] ["wallHeight"].ValueAsFloat () * 0.01f;
			}
		}

		if (data ["settings"] != null) {
			if (data ["settings"] ["storeyHeight"] != null) {
				storeyHeight = data ["settings"] ["storeyHeight"].ValueAsFloat () * 0.01f;
			}
			if (data ["settings"] ["wallHeight"] != null) {
				storeyHeight = data ["settings"] ["wallHeight"].ValueAsFloat () * 0.01f;
			}
		}

		worldStoreyHeight = storeyHeight;
		// The walls start one storey below ground and rise into place over 0.5 s through a DOTween
		// move.
		wallLayer.transform.position = new Vector3 (0, -storeyHeight, 0);
		wallLayer.transform.DOMove (new Vector3 (0, 0, 0), 0.5f);

		//创建天花
		while (wwwDic.Count > 0) {
			yield return new WaitForSeconds (0.1f);
		}
		
		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在创建天花板";
		}
		yield return new WaitForSeconds (0.1f);

		// Ceilings sit at storeyHeight plus groundoffsetY above y = 0.
		CreateCeilings (data, storeyHeight);

		yield return new WaitForSeconds (0.5f);

		//创建门窗
		while (wwwDic.Count > 0) {
			yield return new WaitForSeconds (0.1f);
		}

		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在创建门窗";
		}
		Debug.Log ("正在创建门窗");
		yield return new WaitForSeconds (0.1f);

		// Runs after walls exist, because doors attach to each wall's WallColliderCheck children.
		CreateDoors (data);
		
		yield return new WaitForSeconds (0.5f);

		//创建家具
		while (wwwDic.Count > 0) {
			yield return new WaitForSeconds (0.1f);
		}

		if (ProgressTipLabel != null) {
			ProgressTipLabel.text = "正在创建家具";
		}
		Debug.Log ("正在创建家具");
		yield return new WaitForSeconds (0.1f);
		
		// Set before CreateFurnitures because LoadFileToDo and Update read it during that call.
		maxLoadingFurnitureNum = data ["models"].Count;
		nowLoadingFurnitureNum = 0;
		CreateFurnitures (data);

		yield return new WaitForSeconds (0.5f);
		// The last wait covers the furniture and texture downloads; initFinish then lets Update
		// finish the progress bar.
		while (wwwDic.Count > 0) {
			yield return new WaitForSeconds (0.1f);
		}
		initFinish = true;
	}

	//删除层级下所有子物体
	private void DestroyAllChildren(GameObject obj){
		// Destroy is deferred to the end of the frame, so childCount does not shrink during the
		// loop and index i stays valid.
		for (int i = 0; i < obj.transform.childCount; i++) {
			GameObject child = obj.transform.GetChild (i).gameObject; 
			// Children are handled first, although Destroy on a parent removes its children as
			// well.
			DestroyAllChildren (child);
			Destroy (obj.transform.GetChild (i).gameObject);
		}
	}

	//获取墙体的端点
	private List<Vector3> GetWallPoints(JsonData data,int i){
		// Returns the wall's start and end corners in scene metres: design x, the ground offset,
		// and -design y. A corner name with no match leaves that end at the origin.
		List<Vector3> pointsVector = new List<Vector3> ();

		bool isStartFind = false;
		bool isStopFind = false;
		Vector3 startPos = new Vector3(0,0,0);
		Vector3 stopPos = new Vector3(0,0,0);

		string startCornerName = data ["walls"] [i] ["startCornerName"].ValueAsString ();
		string stopCornerName = data ["walls"] [i] ["stopCornerName"].ValueAsString ();

		// Stops scanning once both names are found; the first corner with a given name wins.
		for (int j = 0; j < data ["corners"].Count; j++) {
			string cornerName = data ["corners"] [j] ["name"].ValueAsString ();
			float X = data ["corners"] [j] ["x"].ValueAsFloat () * 0.01f;
			float Z = data ["corners"] [j] ["y"].ValueAsFloat () * 0.01f;
			if (!isStartFind) {
				if (cornerName == startCornerName) {
					isStartFind = true;
					startPos = new Vector3(X,CreateWorld.groundoffsetY,-Z);
				}
			}

			if (!isStopFind) {
				if (cornerName == stopCornerName) {
					isStopFind = true;
					stopPos = new Vector3(X,CreateWorld.groundoffsetY,-Z);
				}
			}

			if (isStartFind && isStopFind) {
				break;
			}
		}

		pointsVector.Add (startPos);
		pointsVector.Add (stopPos);

		return pointsVector;
	}

	private void CreateFile(string filepath,byte[] data){
		// Takes everything before the last '/' as the directory and creates it when missing.
		string dirName = filepath.Substring(0,filepath.LastIndexOf ("/"));

		if (!Directory.Exists (dirName)) {
			Directory.CreateDirectory (dirName);
		}

		Debug.Log ("保存文件的路径:"+filepath);

		// An empty download is not written, so a later LoadFileToDo does not mistake an empty file
		// for a cached asset.
		if (data.Length == 0) {
			//防止存储空文件
			Debug.Log ("文件下载失败???");
			return;
		}

		// An existing file is never overwritten.
		if (!File.Exists (filepath)) {
			Stream sw = File.Create (filepath);
			sw.Write (data, 0, data.Length);
			sw.Close ();
			sw.Dispose ();
		}
	}

	//判断路径是否位于指定目录内
	private static bool IsPathInsideFolder(string baseDir, string path){
		try {
			// Both paths are resolved to absolute form, which collapses "..", and a separator is
			// appended to the base. A base of /a/Model/ with the path /a/Model/../b/top.png
			// resolves to /a/b/top.png and fails, and /a/ModelX/... fails as well.
			string fullBase = Path.GetFullPath (baseDir).TrimEnd ('/', '\\') + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath (path);
			return fullPath.StartsWith (fullBase, StringComparison.Ordinal);
		} catch (Exception) {
			// Any path error, such as invalid characters, counts as outside.
			return false;
		}
	}

	//从模型数据创建对象(同一模型只解析一次,其余从缓存复制)
	private void CreateLocalObj(byte[] thebytes,string ID,string itemName,GameObject layer,float height,float width,float length,Vector3 pos,float rotationZ,int mirror,string wallID = null,string materialNo = null,int doorSubtype = 0){

		// Creates a scene object from model bytes. A cached item is cloned by
		// CreateLocalObjUseCoroutine; an item being parsed is awaited by the same coroutine;
		// otherwise the bytes are parsed, a copy is cached, and the parsed object itself is
		// placed. Furniture is parsed off the main thread; doors are parsed inline.
		if (thebytes.Length == 0) {
			Debug.Log ("空文件不能创建对象");
			return;
		}

		bool isFurnitureMode = false;

		// Furniture versus door handling is chosen by the layer's name.
		if (layer.name == "models") {
			isFurnitureMode = true;
		}

		//缓存阶段
		if (!modelCache.ContainsKey (itemName)) {

			if (!modelIsParser.ContainsKey (itemName) || !modelIsParser [itemName]) {
				// The flag goes up before parsing, so other requests for this item that arrive
				// meanwhile wait instead of parsing again.
				modelIsParser [itemName] = true;

				GameObject go = new GameObject("model");
				Fenbemex.SelfDefinedObjFormatAnalyzer AssetLoaderStatic = go.AddComponent<Fenbemex.SelfDefinedObjFormatAnalyzer>();

				if (isFurnitureMode) {	//加载家具走多线程逻辑
					
					// Captured before the parse starts so that the main-thread callback can detect
					// a world refresh that happened in between.
					int threadWorldTimes = nowRefreshWorldTimes;

					Loom.MyRunAsync(()=>{

						SelfByteArray byteArr = new SelfByteArray(thebytes);
						AssetLoaderStatic.ParserItem3D(byteArr,itemName,this);

						byteArr = null;

						List<Fenbemex.MeshAndMaterial> mams = AssetLoaderStatic.GetResult();

						// Creating GameObjects has to happen on the main thread, so the results
						// are queued back there.
						Loom.QueueOnMainThread(()=>{

							//世界已刷新时放弃创建
							if (threadWorldTimes != nowRefreshWorldTimes) {
								Debug.Log ("世界已经改变，线程加载完，不再创建对象");
								Destroy (go);
								return;
							}

							for(int i = 0;i < mams.Count;i++){
								GameObject newobj = AssetLoaderStatic.GenerateGameObject(mams[i]);
								
								if (newobj != null) {
									newobj.transform.position = Vector3.zero;
									newobj.transform.parent = go.transform;
								}
							}

							// The cache receives an Instantiate copy, not the parsed object,
							// because the parsed object is placed in the scene below and gets its
							// own scale and components.
							if (!modelCache.ContainsKey (itemName)) {
								GameObject cloneModel = Instantiate (go, new Vector3 (0, -100000f, 0), Quaternion.Euler (new Vector3 (0, 0, 0)));
								cloneModel.transform.parent = clonePool.transform;
								modelCache.Add (itemName, cloneModel);
							}

							//通过模型创建对象
							CreateLocalObjByCache(go, thebytes, ID, itemName, layer, height, width, length, pos, rotationZ, mirror, wallID, materialNo,doorSubtype);
						});
					});
				} else {
					
					// The door path parses on the main thread, so the object exists as soon as
					// this call returns.
					SelfByteArray byteArr = new SelfByteArray(thebytes);
					AssetLoaderStatic.ParserItem3D(byteArr,itemName,this);
					byteArr = null;

					List<Fenbemex.MeshAndMaterial> mams = AssetLoaderStatic.GetResult();

					for(int i = 0;i < mams.Count;i++){
						GameObject newobj = AssetLoaderStatic.GenerateGameObject(mams[i]);

						if (newobj) {
							newobj.transform.position = Vector3.zero;
							newobj.transform.parent = go.transform;
						}
					}


					if (!modelCache.ContainsKey (itemName)) {
						GameObject cloneModel = Instantiate (go, new Vector3 (0, -100000f, 0), Quaternion.Euler (new Vector3 (0, 0, 0)));
						cloneModel.transform.parent = clonePool.transform;
						modelCache.Add (itemName, cloneModel);
					}

					//通过模型创建对象
					CreateLocalObjByCache(go, thebytes, ID, itemName, layer, height, width, length, pos, rotationZ, mirror, wallID, materialNo,doorSubtype);
				}

			} else {	//等待正在解析的模型
				// Another request is still parsing this item; the coroutine polls until the cached
				// copy appears.
				StartCoroutine (CreateLocalObjUseCoroutine (thebytes, ID, itemName, layer, height, width, length, pos, rotationZ, mirror, wallID, materialNo, doorSubtype));
			}
			//缓存机制启动
		} else {
			StartCoroutine (CreateLocalObjUseCoroutine (thebytes, ID, itemName, layer, height, width, length, pos, rotationZ, mirror, wallID, materialNo,doorSubtype));
		}
	}

	//协程方式建立对象
	IEnumerator CreateLocalObjUseCoroutine(byte[] thebytes,string ID,string itemName,GameObject layer,float height,float width,float length,Vector3 pos,float rotationZ,int mirror,string wallID = null,string materialNo = null,int doorSubtype = 0){
		// Polls once per second. A refresh's StopAllCoroutines ends the wait if the cached copy
		// never appears.
		while (!modelCache.ContainsKey (itemName)) {
			yield return new WaitForSeconds (1f);
		}

		// The cached copy was parked at y = -100000; it is moved to the origin before
		// ObjAddBoxCollider measures it.
		GameObject go = Instantiate (modelCache [itemName]);
		go.transform.position = new Vector3(0,0,0);

		CreateLocalObjByCache(go, thebytes, ID, itemName, layer, height, width, length, pos, rotationZ, mirror, wallID, materialNo,doorSubtype);
	}

	//通过缓存建立对象
	private void CreateLocalObjByCache(GameObject go,byte[] thebytes,string ID,string itemName,GameObject layer,float height,float width,float length,Vector3 pos,float rotationZ,int mirror,string wallID = null,string materialNo = null,int doorSubtype = 0){
		
		//设置对象为层级的子节点
		go.transform.parent = layer.transform;

		//设置门窗
		if (layer.name == "doors"  && wallID != null) {
			// Registers the door with every WallColliderCheck under its wall's object.
			GameObject wall = GameObject.Find ("walls/wall-" + wallID);
			if (wall) {
				for (int i = 0; i < wall.transform.childCount; i++) {
					Transform t = wall.transform.GetChild (i);
					WallColliderCheck wcc = t.GetComponent<WallColliderCheck> ();

					if (wcc) {
						wcc.AddChildDoor(go);
					}
				}
			}
		}

		//创建BoxCollider
		ObjAddBoxCollider(go);

		//如果是窗台石生成门洞
		if (layer.name == "doors"  && wallID != null && materialNo != null && materialNo.Length > 0) {

			// A sill material makes the door frame its faces with that texture. The callback runs
			// only when the texture is found.
			LoadFileToDo (materialNo, "top.png", (byte[] bytes) => {
				string realNo = SelfPlayerPrefs.GetInstance.GetString(materialNo);
				Texture2D tex2d_2 = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d_2) {
					CreateDoorBlock(tex2d_2, go);
				}
			});

			// Adds 1 cm to the depth used for scaling below.
			length += 0.01f;
		}
		
		// The collider's size comes from world bounds taken while the object is still unscaled at
		// the origin, so it equals the model's raw extent.
		Vector3 bounds = go.GetComponent<BoxCollider>().bounds.max - go.GetComponent<BoxCollider>().bounds.min;
		// Collider x maps to width, y to length and z to height. A model 2 × 1 × 0.5 placed with
		// width 1, length 0.5 and height 2 gets scale (0.5, 0.5, 4) before the signs below.
		Vector3 bound = new Vector3 (width / bounds.x, length / bounds.y, height / bounds.z);

		// The y axis is negated, and x is negated for a mirrored item; GetNowSceneWorldJsonData
		// reads the mirror flag back from the sign of x.
		go.transform.localScale = new Vector3((mirror == 1 ? -1 : 1) * bound.x, -bound.y, bound.z);
		go.transform.position = pos;
		// The -90° turn about x stands the model's z axis up as height; rotationZ then turns it
		// about the vertical.
		go.transform.Rotate (new Vector3 (-90, rotationZ, 0));
		
		// A Unity trigger collider reports contacts only when a Rigidbody is involved; freezing
		// all axes with gravity off keeps it from moving.
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.useGravity = false;
		//固定刚体
		rb.constraints = RigidbodyConstraints.FreezeAll;

		if (layer.name == "models") {
			// Counts toward the furniture progress in Update as soon as the 3D object exists,
			// before its 2D sprite.
			nowLoadingFurnitureNum += 1;
			Furniture furn = go.AddComponent<Furniture>();
			furn.SetProperties(ID, itemName);

			LoadFileToDo (itemName, "top.png", (byte[] bytes) => {
				string realNo = SelfPlayerPrefs.GetInstance.GetString(itemName);

				Texture2D tex2d_1 = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d_1) {
					furn.Create2DSprite(tex2d_1, pos, height, width, length);
					//移除占位对象
					Transform releaseTF = modelLayer.transform.FindChild ("furniture-" + ID);
					// The placeholder named "furniture-ID" from CreateFurniture is removed only
					// once the top-view texture has loaded; without that texture the placeholder
					// stays.
					if (releaseTF) {
						Destroy (releaseTF.gameObject);
					}
				}
			});
		}else if(layer.name == "doors") {
			// Doors get their 2D sprite from the opening's subtype, position, width and depth.
			Door door = go.AddComponent<Door>();
			door.Create2DSprite(doorSubtype, pos, width, length);
		}
	}

	/// <summary>
	/// Builds four textured quads on the collider's sides, using the collider's corners in world
	/// space.
	/// </summary>
	private void CreateDoorBlock(Texture2D texture,GameObject go){
		BoxCollider boxCollider = go.GetComponent<BoxCollider> ();
		// Indices 0–3 are the corners on the local -y side of the collider and 4–7 those on +y, in
		// the same x/z order.
		Vector3[] vertexs = new Vector3[8];
		vertexs[0] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(boxCollider.size.x, -boxCollider.size.y, boxCollider.size.z) * 0.5f);
		vertexs[1] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(-boxCollider.size.x, -boxCollider.size.y, boxCollider.size.z) * 0.5f);
		vertexs[2] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(-boxCollider.size.x, -boxCollider.size.y, -boxCollider.size.z) * 0.5f);
		vertexs[3] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(boxCollider.size.x, -boxCollider.size.y, -boxCollider.size.z) * 0.5f);
		
		vertexs[4] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(boxCollider.size.x, boxCollider.size.y, boxCollider.size.z) * 0.5f);
		vertexs[5] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(-boxCollider.size.x, boxCollider.size.y, boxCollider.size.z) * 0.5f);
		vertexs[6] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(-boxCollider.size.x, boxCollider.size.y, -boxCollider.size.z) * 0.5f);
		vertexs[7] = boxCollider.transform.TransformPoint(boxCollider.center + new Vector3(boxCollider.size.x, boxCollider.size.y, -boxCollider.size.z) * 0.5f);

		//01_23_45_67
		for (int i = 0; i < 4; i++) {
			// The quads are the +z, -z, +x and -x faces in turn; the ±y faces get none.
			Vector3[] list = new Vector3[]{ vertexs [0], vertexs [1], vertexs [5], vertexs [4] };
			if (i == 1) {
				list = new Vector3[]{ vertexs [2], vertexs [3], vertexs [7], vertexs [6] };
			}
			if (i == 2) {
				list = new Vector3[]{ vertexs [0], vertexs [3], vertexs [7], vertexs [4] };
			}
			if (i == 3) {
				list = new Vector3[]{ vertexs [1], vertexs [2], vertexs [6], vertexs [5] };
			}

			GameObject smallGo = new GameObject ("block");
			smallGo.transform.parent = go.transform;
			MeshFilter mf = smallGo.AddComponent<MeshFilter> ();

			// The quads are built from the collider's world-space corners.
			mf.mesh.vertices = list;

			mf.mesh.uv = new Vector2[]{ new Vector2 (0, 0), new Vector2 (0, 1),new Vector2 (1, 1),new Vector2 (1, 0) };
			mf.mesh.triangles = new int[]{ 0,1,2,2,3,0 };

			// A negative x scale flips the handedness, so the set of faces whose winding is
			// reversed to {0, 2, 1, 2, 0, 3} changes with the sign.
			if(go.transform.localScale.x >= 0){
				if (i == 2) {
					mf.mesh.triangles = new int[]{ 0,2,1,2,0,3 };
				}
			}else{
				if (i == 0 || i == 1 || i == 3) {
					mf.mesh.triangles = new int[]{ 0,2,1,2,0,3 };
				}
			}

			MeshRenderer mr = smallGo.AddComponent<MeshRenderer> ();
			// A new material per quad, so each quad holds its own texture.
			Material mat = new Material (Shader.Find ("Shader Forge/GameShader_OneFace"));

			mat.SetTexture ("_Diffuse", texture);
			mat.color = new Color (1, 1, 1);
			mr.material = mat;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
		}
	}

	//允许下载
	private void StartDownload(Action<bool> action){
		Debug.Log ("允许下载");
		// The prompt's accept callback. Flag 3 releases the waiting downloads, and since the
		// prompt needs flag 0, it does not appear again until the next reset.
		stopDownloadFlag = 3;			//允许下载状态
	}

	//终止下载
	private void DestoryDownload(Action<bool> action){
		// The prompt's decline callback. Downloads that are waiting, or start later, exit without
		// fetching, and Update drives the bar to 100%.
		Debug.Log ("终止下载");
		stopDownloadFlag = 2;
	}

	//创造家具
	private void CreateFurnitures(JsonData data){
		// Converts centimetres to metres and maps design (x, y, z) to scene (x, z + offset, -y)
		// for each model.
		for (int i = 0; i < data ["models"].Count; i++) {
			string ID = data ["models"] [i] ["name"].ValueAsString();
			string itemNo = data ["models"] [i] ["itemNo"].ValueAsString ();
			float height = data ["models"] [i] ["height"].ValueAsFloat() * 0.01f;
			float width = data ["models"] [i] ["width"].ValueAsFloat() * 0.01f;
			float length = data ["models"] [i] ["length"].ValueAsFloat() * 0.01f;
			float X = data ["models"] [i] ["x"].ValueAsFloat() * 0.01f;
			float Y = data ["models"] [i] ["y"].ValueAsFloat() * 0.01f;
			float Z = data ["models"] [i] ["z"].ValueAsFloat() * 0.01f;
			float rotationZ = data ["models"] [i] ["rotationZ"].ValueAsFloat();
			int mirror = data ["models"] [i] ["mirror"].ValueAsInt();
			CreateFurniture(ID, itemNo, height, width, length, new Vector3(X, Z + groundoffsetY, -Y), rotationZ, mirror);
		}
	}

	//创造一件家具
	private void CreateFurniture(string ID, string type, float height, float width, float length, Vector3 pos, float rotationZ, int mirror){
		// Places a scaled copy of the scene's "Empty3D" object at once as a placeholder; the real
		// model replaces it when its file and top texture load.
		GameObject Empty3D = GameObject.Find ("Empty3D");
		GameObject go = Instantiate (Empty3D, pos, Quaternion.Euler (new Vector3 (0, rotationZ,0)));
		go.name = "furniture-" + ID;
		go.transform.parent = modelLayer.transform;
		go.transform.localScale = new Vector3(width, height, length);

		// The model file is fetched by item number under the fixed file name; an unmapped number
		// only advances the furniture counter.
		LoadFileToDo (type, "item.hljm", (byte[] bytes) => {

			CreateLocalObj(bytes, ID, type, modelLayer, height, width, length, pos, rotationZ, mirror,null,null,0);

		});
    }

	//添加家具(类方法)
	public static void CreateFurniture(ItemManager.ItemDetailData item,string uuid){
		// An empty uuid adds a new item at the screen centre; otherwise the visible furniture with
		// that ID is replaced.
		if (uuid.Length == 0) {
			if (thiz) {
				thiz.AddFurnitureToScene (item);
			}
		} else {
			if (thiz) {
				thiz.ReplaceFurnitureToScene (item,uuid);
			}
		}
	}

	//替换家具(实例方法)
	private void ReplaceFurnitureToScene(ItemManager.ItemDetailData item,string uuid){
		GameObject gameObjectIsActive = null;

		GameObject models = GameObject.Find ("models");
		// Only a visible furniture with that ID is considered; hidden ones left by earlier
		// replacements are skipped.
		for (int i = models.transform.childCount - 1; i >= 0; i--) {
			GameObject go = models.transform.GetChild (i).gameObject;
			Furniture f = go.GetComponent<Furniture> ();

			if (go.activeSelf && f.ID == uuid) {
				gameObjectIsActive = go;
				break;
			}
		}

		if (gameObjectIsActive == null) {
			return;
		}

		Debug.Log ("找到将要替换的家具(uuid=" + uuid + ")");

		// Collider x maps to width, y to length and z to height, as in CreateLocalObjByCache. The
		// argument order below passes them back in that order, so the replacement keeps the old
		// item's footprint rather than the new item's catalogue size.
		Vector3 bounds = gameObjectIsActive.GetComponent<BoxCollider>().size;
		float height = Mathf.Abs(bounds.x * gameObjectIsActive.transform.localScale.x);
		float width = Mathf.Abs(bounds.y * gameObjectIsActive.transform.localScale.y);
		float length = Mathf.Abs(bounds.z * gameObjectIsActive.transform.localScale.z);

		// The position already includes groundoffsetY, so it is passed through unchanged.
		Vector3 pos = gameObjectIsActive.transform.position;

		float rotationZ = gameObjectIsActive.transform.eulerAngles.y;
		if (rotationZ > 180) {
			rotationZ -= 360;
		}

		int mirror = gameObjectIsActive.transform.localScale.x > 0 ? 0 : 1;

		//新建一件家具
		CreateFurniture (uuid,item.no,length,height,width,pos,rotationZ,mirror);
		//旧家具隐藏
		Furniture ft = gameObjectIsActive.GetComponent<Furniture> ();
		// The hidden original takes a fresh ID, so the replacement alone owns the old ID in scene
		// and JSON lookups.
		ft.SetProperties (DES.GenerateUUID(), ft.ItemNo);

		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));

		// The original is hidden rather than destroyed; RefreshSceneModelMemoryData destroys
		// hidden furniture later.
		ft.enabled = false;
		ft.gameObject.SetActive(false);	//隐藏当前替换的家具来保证本地存储状态与面前显示状态一致
	}

	//添加家具(实例方法)
	private void AddFurnitureToScene(ItemManager.ItemDetailData item){		
		//射线检测屏幕中心位置
		Vector2 screenPos = new Vector2 (Screen.width / 2, Screen.height / 2);
		// Casts from the centre of the screen to find where the new item goes.
		RaycastHit hit;

		//模式(2d相机模式和3d相机模式)
		string raycastLayerMask = "2DBigGround";
		// The 2D editing camera wins when present and casts against "2DBigGround"; otherwise the
		// main camera casts against "BigGround". Without either camera nothing is added.
		GameObject cameraGameObject = GameObject.Find ("CameraController/2DEditCamera");
		if (!cameraGameObject) {
			cameraGameObject = GameObject.Find ("CameraController/Main Camera");
			raycastLayerMask = "BigGround";
			if (!cameraGameObject) {
				return;
			}
		}
		
		Camera mainCamera = cameraGameObject.GetComponent<Camera>();
		if (!mainCamera) {
			Debug.Log("找不到主摄像机");
			return;
		}

		// Only hits within 1000 units on the chosen layer count; a miss adds nothing.
		if (Physics.Raycast (mainCamera.ScreenPointToRay (screenPos),out hit,1000,LayerMask.GetMask(raycastLayerMask))) {
			GameObject hitObj = hit.collider.gameObject;
			Vector3 hitPoint = hit.point;

			//放置在地面偏移高度上
			Vector3 pos = new Vector3 (hitPoint.x, groundoffsetY, hitPoint.z);

			//使用ID
			string ID = DES.GenerateUUID();
			string itemNo = item.no;

			// Catalogue sizes are in centimetres.
			float height = item.height * 0.01f;
			float width = item.width * 0.01f;
			float length = item.length * 0.01f;

			// A new item starts unrotated and unmirrored with a fresh random ID.
			float rotationZ = 0;
			int mirror = 0;

			this.CreateFurniture(ID, itemNo, height, width, length, pos, rotationZ, mirror);
		}
	}

	//创造门
	private void CreateDoors(JsonData data){

		// Builds every opening: centimetres to metres, design y to scene -z, and the owning wall's
		// thickness as the depth.
		for (int i = 0; i < data ["openings"].Count; i++) {
			string ID = data ["openings"] [i] ["name"].ValueAsString();
			float height = data ["openings"] [i] ["height"].ValueAsFloat() * 0.01f;
			float width = data ["openings"] [i] ["width"].ValueAsFloat() * 0.01f;
			float length = data ["openings"] [i] ["length"].ValueAsFloat() * 0.01f;
			float X = data ["openings"] [i] ["x"].ValueAsFloat() * 0.01f;
			float Y = data ["openings"] [i] ["y"].ValueAsFloat() * 0.01f;
			float Z = data ["openings"] [i] ["z"].ValueAsFloat() * 0.01f;

			string itemNo = string.Empty;
			int doorSubtype = 0;
			// A numeric "type" such as 201 becomes the item number as text, unless an explicit
			// "itemNo" overrides it below.
			if (data ["openings"] [i] ["type"] != null) {
				doorSubtype = data ["openings"] [i] ["type"].ValueAsInt ();
				itemNo = doorSubtype.ToString();
			}

			if (data ["openings"] [i] ["itemNo"] != null) {
				itemNo = data ["openings"] [i] ["itemNo"].ValueAsString ();
			}

			float rotationZ = data ["openings"] [i] ["rotationZ"].ValueAsFloat();
			int mirror = data ["openings"] [i] ["mirror"].ValueAsInt();
			string wallName = data ["openings"] [i] ["wallName"].ValueAsString();		//吧台不会有所属墙体

			// The wall's "length" field is what CreateWalls uses as thickness, so a wall with
			// length 24 gives the door a depth of 0.24.
			for(int j = 0;j < data ["walls"].Count;j++){
				string wid = data ["walls"] [j] ["name"].ValueAsString ();
				if (wid == wallName) {
					length = data ["walls"] [j] ["length"].ValueAsFloat () * 0.01f;
					break;
				}
			}

			//默认窗台石材质
			string realMaterialNo = "01ca25266d1a11e7b62200163e0e72dc";
			// Openings without "materialNo" fall back to a fixed default sill material.
			JsonData materialData = data ["openings"] [i] ["materialNo"];
			if (materialData != null) {
				realMaterialNo = materialData.ValueAsString ();
			}

			CreateDoor(ID, wallName, itemNo,doorSubtype, realMaterialNo, height, width, length, new Vector3(X, Z + groundoffsetY, -Y), rotationZ, mirror);
		}
	}

	//创建一扇门
	private void CreateDoor(string ID, string wallID, string type ,int doorSubtype, string materialNo,float height, float width, float length, Vector3 pos, float rotationZ, int mirror){

		//吧台的情况下创建空门
		if (type.Length == 0 || type == "0") {
			// Openings of type "0", or with no type or item number, get an invisible collider-only
			// door.
			CreateEmptyDoor(ID,wallID, type,materialNo,height,width,length,pos,rotationZ,mirror);
			return;
		} else {	//门窗类型对应的模型编号
			// Types 201–203 and 301–303 are swapped for fixed model numbers seeded in Awake; any
			// other value is used as an item number as it stands.
			if (type == "201") {
				type = "4c6f640a6d1611e79f8200163e0e72dc";
			} else if (type == "202") {
				type = "8cd725966d1611e79f8200163e0e72dc";
			} else if (type == "203") {
				type = "bf954ad06d1611e7b62200163e0e72dc";
			} else if (type == "301") {
				type = "f2c36fc26d1b11e7b62200163e0e72dc";
			} else if (type == "302") {
				type = "3621f4d66d2711e79f8200163e0e72dc";
			} else if (type == "303") {
				type = "292827e66d1811e79f8200163e0e72dc";
			}
		}

		// The model file is fetched under the same fixed file name used for furniture.
		LoadFileToDo (type, "item.hljm", (byte[] bytes) => {

			CreateLocalObj(bytes, ID, type, doorLayer, height, width, length, pos, rotationZ, mirror, wallID, materialNo,doorSubtype);

		});
    }

	//创建空门洞
	private void CreateEmptyDoor(string ID, string wallID, string type,string materialNo,float height, float width, float length, Vector3 pos, float rotationZ, int mirror){
		// Builds an invisible door: a trigger box sized to the opening and registered with the
		// wall's WallColliderCheck children, with a 2D sprite of subtype 0.
		GameObject cube = new GameObject("model");
		cube.transform.parent = doorLayer.transform;

		//设置门窗
		if (wallID != null) {
			GameObject wall = GameObject.Find ("walls/wall-" + wallID);
			if (wall) {
				for (int i = 0; i < wall.transform.childCount; i++) {
					Transform t = wall.transform.GetChild (i);
					WallColliderCheck wcc = t.GetComponent<WallColliderCheck> ();
					if (wcc) {
						wcc.AddChildDoor(cube);
					}
				}
			}
		}

		//创建BoxCollider
		BoxCollider cubeBoxCollider = cube.AddComponent<BoxCollider>();
		// The same frozen, trigger-only setup as modelled doors.
		cubeBoxCollider.isTrigger = true;
		
		// Spans -1..1 on x and y and 0..2 on z, so after the -90° turn about x the box rises from
		// its base point.
		cubeBoxCollider.center = new Vector3(0,0,1);
		cubeBoxCollider.size = new Vector3(2,2,2);
		
		//如果是窗台石生成门洞
		if (wallID != null && materialNo != null && materialNo.Length > 0) {

			LoadFileToDo (materialNo, "top.png", (byte[] bytes) => {
				string realNo = SelfPlayerPrefs.GetInstance.GetString(materialNo);
				Texture2D tex2d_2 = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d_2) {
					CreateDoorBlock(tex2d_2, cube);
				}
			});

			length += 0.01f;
		}
		
		// Bounds of 2 on each axis give scale (width/2, length/2, height/2): a 0.9 × 0.24 × 2.1
		// opening gets (0.45, -0.12, 1.05) after the y sign flip.
		Vector3 bounds = cube.GetComponent<BoxCollider>().bounds.max - cube.GetComponent<BoxCollider>().bounds.min;
		Vector3 bound = new Vector3 (width / bounds.x, length / bounds.y, height / bounds.z);
		
		cube.transform.localScale = new Vector3((mirror == 1 ? -1 : 1) * bound.x, -bound.y, bound.z);
		cube.transform.position = pos;
		cube.transform.Rotate (new Vector3 (-90, rotationZ, 0));
		
		Rigidbody rb = cube.AddComponent<Rigidbody>();
		rb.useGravity = false;
		//固定刚体
		rb.constraints = RigidbodyConstraints.FreezeAll;

		Door door = cube.AddComponent<Door>();
		door.Create2DSprite(0,pos, width, length);
	}

	//添加包围盒碰撞体
	private void ObjAddBoxCollider(GameObject obj){
		
		// Fits a trigger box around the world-space render bounds of the object's direct children.
		// Using world bounds as the local centre and size holds because callers measure the object
		// at the origin, unrotated and unscaled.
		BoxCollider boxCollider = obj.AddComponent<BoxCollider>();
		boxCollider.isTrigger = true;
		
		Vector3 min =  new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);
		Vector3 max =  new Vector3(float.MinValue,float.MinValue,float.MinValue);
		
		// Only direct children with a MeshRenderer are measured; deeper descendants are not.
		for (int i = 0; i < obj.transform.childCount; i++) {
			GameObject child = obj.transform.GetChild (i).gameObject;
			if(child.GetComponent<MeshRenderer>() == null)
				continue;
			if (min.x > child.GetComponent<MeshRenderer>().bounds.min.x)
				min.x = child.GetComponent<MeshRenderer>().bounds.min.x;
			if (min.y > child.GetComponent<MeshRenderer>().bounds.min.y)
				min.y = child.GetComponent<MeshRenderer>().bounds.min.y;
			if (min.z > child.GetComponent<MeshRenderer>().bounds.min.z)
				min.z = child.GetComponent<MeshRenderer>().bounds.min.z;
			
			if (max.x < child.GetComponent<MeshRenderer>().bounds.max.x)
				max.x = child.GetComponent<MeshRenderer>().bounds.max.x;
			if (max.y < child.GetComponent<MeshRenderer>().bounds.max.y)
				max.y = child.GetComponent<MeshRenderer>().bounds.max.y;
			if (max.z < child.GetComponent<MeshRenderer>().bounds.max.z)
				max.z = child.GetComponent<MeshRenderer>().bounds.max.z;
		}
		boxCollider.center = (min + max) / 2;
		// With no measured child, min and max stay at their extremes, so the size clamps to 0 and
		// the centre works out to the origin.
		boxCollider.size = new Vector3 (Math.Max(0, (max - min).x), Math.Max(0, (max - min).y), Math.Max(0, (max - min).z));
	}

	//查找房间点集对应的凸包检测结果(目前不使用,总是返回-1)
	private int IndexOfJsonDataInWhichRooms(JsonData oneClosePoints){
		return -1;
	}

	//创建地板
	private Vector4 CreateFloors(JsonData data){
		// Builds one floor per room and returns the plan bounds in design orientation: x, design
		// y, max x, max design y.
		float minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;
		for (int i = 0; i < data ["rooms"].Count; i++) {
			string roomName = data ["rooms"] [i] ["name"].ValueAsString();

			//功能房间名称登记
			JsonData tagData = data ["rooms"] [i] ["tag"];
			string tag = string.Empty;
			if (tagData != null) {
				tag = tagData.ValueAsString ();
			}

			if (tag.Length > 0) {
				// Tags are registered with Dictionary.Add, so a repeated room name throws.
				worldRoomFuncNameDic.Add (roomName,tag);
			} else {		//脏数据解决方案
				worldRoomFuncNameDic.Add (roomName,"未命名");
			}

			JsonData ydata = data ["rooms"] [i] ["points"];
			int ydataCount = ydata.Count;
			// Returns -1 here, so the branches reading worldRoomAllClosePoints do not run and
			// points come from the JSON.
			int indexOfDataInRoom = IndexOfJsonDataInWhichRooms(ydata);

			if(indexOfDataInRoom >= 0){
				ydataCount = worldRoomAllClosePoints [indexOfDataInRoom].Count;
			}

			Vector3[] vertices = new Vector3[ydataCount];
			for (int j = 0; j < ydataCount; j++) {

				float X, Y;

				if (indexOfDataInRoom >= 0) {
					X = worldRoomAllClosePoints [indexOfDataInRoom] [j].x;
					Y = -worldRoomAllClosePoints [indexOfDataInRoom] [j].y;
				} else {
					X = ydata [j] ["x"].ValueAsFloat () * 0.01f;
					Y = ydata [j] ["y"].ValueAsFloat () * 0.01f;
				}

						
				// Design y becomes scene -z, while the bounds below track the un-negated design y.
				vertices [j] = new Vector3 (X, groundoffsetY, -Y);

				if (minX > X)
					minX = X;
				if (minZ > Y)
					minZ = Y;
				
				if (maxX < X)
					maxX = X;
				if (maxZ < Y)
					maxZ = Y;
			}

			string floorMaterialNo = string.Empty;

			JsonData floorMaterialData = data ["rooms"] [i] ["floorMaterialNo"];
			if (floorMaterialData != null) {
				floorMaterialNo = floorMaterialData.ValueAsString ();
			}

			CreateFloor(roomName,vertices,floorMaterialNo);
		}
		return new Vector4 (minX, minZ, maxX, maxZ);
	}

	//创建地板
	private void CreateFloor(string ID, Vector3[] vertices,string materialNo){
		// The floor goes on the "Ground" layer with an upward normal, a MeshCollider, and a
		// texture loaded by material number.
		GameObject go = new GameObject ("floor-" + ID);
		go.transform.parent = floorLayer.transform;
		go.layer = LayerMask.NameToLayer ("Ground");
		MeshFilter mf = go.AddComponent<MeshFilter> ();
		mf.mesh.vertices = vertices;
		
		// UVs are the world x and z, so the texture repeats once per metre.
		Vector2[] uv = new Vector2[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			uv [i].x = vertices [i].x * 1;
			uv [i].y = vertices [i].z * 1;
		}
		mf.mesh.uv = uv;
		
		//三角剖分
		List<int> triangles = new List<int>();
		Vector2[] contour2D_0 = new Vector2[vertices.Length];
		for(int i = 0;i < vertices.Length;i++){
			contour2D_0[i] = new Vector2(vertices[i].x, vertices[i].z);
		}
		// Ear clipping on x and z. A polygon it cannot fully clip leaves a partial triangle list.
		TrianglesProcess(contour2D_0,ref triangles);

		mf.mesh.triangles = triangles.ToArray();



		Vector3[] normals = new Vector3[vertices.Length];
		for(int i=0;i<vertices.Length;i++)
		{
			normals[i]=new Vector3(0,1,0);
		}
		mf.mesh.normals=normals;
		MeshRenderer mr = go.AddComponent<MeshRenderer> ();
		// Later texture loads go through mr.material, which Unity gives this renderer as its own
		// copy, so each room's texture stays separate from the shared floorMaterial.
		mr.material = floorMaterial;

		MeshCollider mc = go.AddComponent<MeshCollider> ();
		mc.sharedMesh = mf.mesh;

		//设置默认值
		if (materialNo.Length == 0) {
			// Rooms without a floor material use a fixed default number.
			materialNo = "223e41266d1e11e79f8200163e0e72dc";
		}

		if (materialNo.Length > 0) {
			LoadFileToDo (materialNo, "top.png",(byte[] bytes)=>{
				string realNo = SelfPlayerPrefs.GetInstance.GetString(materialNo);
				Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d) {
					// The texture goes into the "_Diffuse" slot; if the file is unavailable the
					// untextured material stays.
					mr.material.SetTexture ("_Diffuse", tex2d);
				}
			});
		}
	}

	//创建天花板
	private void CreateCeilings(JsonData data,float storeyHeight){

		// Each room gets two ceiling meshes at storey height, the second hung 0.1 above the first
		// as its child.
		for (int i = 0; i < data ["rooms"].Count; i++) {

			JsonData ydata = data ["rooms"] [i] ["points"];

			int ydataCount = ydata.Count;

			int indexOfDataInRoom = IndexOfJsonDataInWhichRooms (ydata);
			if (indexOfDataInRoom >= 0) {
				ydataCount = worldRoomAllClosePoints [indexOfDataInRoom].Count;
			}

			Vector3[] vertices = new Vector3[ydataCount];

			for (int j = 0; j < ydataCount; j++) {
				float X, Y;

				if (indexOfDataInRoom >= 0) {
					X = worldRoomAllClosePoints [indexOfDataInRoom] [j].x;
					Y = -worldRoomAllClosePoints [indexOfDataInRoom] [j].y;
				} else {
					X = ydata [j] ["x"].ValueAsFloat () * 0.01f;
					Y = ydata [j] ["y"].ValueAsFloat () * 0.01f;
				}
				
				// Same plan mapping as floors, raised by the storey height plus the ground offset.
				vertices [j] = new Vector3 (X, storeyHeight + groundoffsetY, -Y);
			}

			string ceilingMaterialNo = string.Empty;

			JsonData ceilingMaterialData = data ["rooms"] [i] ["ceilingMaterialNo"];
			if (ceilingMaterialData != null) {
				ceilingMaterialNo = ceilingMaterialData.ValueAsString ();
			}

			GameObject realCeiling = CreateCeiling(vertices,ceilingMaterialNo);

			GameObject tmpCeiling = CreateCeiling(vertices, ceilingMaterialNo);
			tmpCeiling.transform.parent = realCeiling.transform;
			// The copy is placed 0.1 above the first ceiling, in the same outline and material.
			tmpCeiling.transform.localPosition = new Vector3(0, 0.1f, 0);
		}
	}

	//建立天花板
	private GameObject CreateCeiling(Vector3[] vertices, string ceilingMaterialNo){
		// Builds a downward-facing ceiling mesh and loads its texture by material number, falling
		// back to a fixed default.
		GameObject go = new GameObject ("ceiling");
		go.transform.parent = ceilingLayer.transform;
		MeshFilter mf = go.AddComponent<MeshFilter> ();
		mf.mesh.vertices = vertices;

		Vector2[] uv = new Vector2[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			uv [i].x = vertices [i].x * 1;
			uv [i].y = vertices [i].z * 1;
		}
		mf.mesh.uv = uv;

		//三角剖分
		List<int> triangles = new List<int>();
		Vector2[] contour2D_0 = new Vector2[vertices.Length];
		for(int i = 0;i < vertices.Length;i++){
			contour2D_0[i] = new Vector2(vertices[i].x, vertices[i].z);
		}
		TrianglesProcess(contour2D_0,ref triangles);

		//翻转三角形方向,使天花朝下
		for (int i = 0; i < triangles.Count; i += 3) {
			// Swapping the first and third index of each triangle, (a, b, c) to (c, b, a),
			// reverses the winding, so the face shows from below.
			int ccc = triangles[i + 2];
			triangles[i + 2] = triangles[i];
			triangles[i] = ccc;
		}

		mf.mesh.triangles = triangles.ToArray();

		Vector3[] normals = new Vector3[vertices.Length];
		for(int i=0;i<vertices.Length;i++)
		{
			normals[i]=new Vector3(0,-1,0);
		}
		mf.mesh.normals=normals;
		MeshRenderer mr = go.AddComponent<MeshRenderer> ();
		mr.material = ceilingMaterial;
		// Shadows are cast from both sides of this single-sided mesh.
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

		//设置默认天花材质
		if (ceilingMaterialNo.Length == 0) {
			ceilingMaterialNo = "01ca25266d1a11e7b62200163e0e72dc";
		}

		if (ceilingMaterialNo.Length > 0) {
			LoadFileToDo (ceilingMaterialNo, "top.png",(byte[] bytes)=>{
				string realNo = SelfPlayerPrefs.GetInstance.GetString(ceilingMaterialNo);
				Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d) {
					mr.material.SetTexture ("_Diffuse", tex2d);
				}
			});
		}

		return go;
	}
				
	//创建墙体
	private void CreateWalls(JsonData data){
		// For each wall this gathers thickness, skirting per side, materials, whether it needs
		// one-sided faces and which walls meet it at each end, and then builds it.
		for (int i = 0; i < data ["walls"].Count; i++) {
			string ID = data ["walls"] [i] ["name"].ValueAsString();
			float height = data ["walls"] [i] ["height"].ValueAsFloat() * 0.01f;
			// The wall's "length" field is its thickness, used as the full width across the wall.
			float width  = data ["walls"] [i] ["length"].ValueAsFloat() * 0.01f;

			string wallfMaterialNo = string.Empty;
			string wallfSkirtingMaterialNo = string.Empty;
			float wallfSkirtingHeight = 0;

			string wallbMaterialNo = string.Empty;
			string wallbSkirtingMaterialNo = string.Empty;
			float wallbSkirtingHeight = 0;

			// A side whose room name does not appear in rooms is treated below as having no room.
			string forwardRoomName = data ["walls"] [i] ["forwardRoomName"].ValueAsString();
			string backwardRoomName = data ["walls"] [i] ["backwardRoomName"].ValueAsString();

			bool isForwardRoomExist = false;
			bool isBackwardRoomExist = false;

			for (int j = 0; j < data ["rooms"].Count; j++) {
				string roomName = data ["rooms"] [j] ["name"].ValueAsString();

				string skirtingNo = "c9c9418c6d1b11e79f8200163e0e72dc";
				float skirtingHeight = 0;
				// skirtingOn missing: a 0.12 m skirting with the default material. skirtingOn
				// equal to 1: the room's material and height, so skirtingHeight 10 gives 0.10 m,
				// and a missing height gives none. Any other value: no skirting.
				JsonData skirtingData = data ["rooms"] [j] ["skirtingOn"];

				if (skirtingData == null) {
					skirtingHeight = 0.12f;
				}

				if (skirtingData != null && skirtingData.ValueAsInt () == 1) {
					JsonData skirtingMaterialData = data ["rooms"] [j] ["skirtingMaterialNo"];
					if (skirtingMaterialData != null) {
						skirtingNo = skirtingMaterialData.ValueAsString ();
					}

					JsonData skirtingHeightData = data ["rooms"] [j] ["skirtingHeight"];
					if (skirtingHeightData != null) {
						skirtingHeight = skirtingHeightData.ValueAsFloat () * 0.01f;
					}
				}

				if (forwardRoomName == roomName) {
					isForwardRoomExist = true;
					wallfSkirtingMaterialNo = skirtingNo;
					wallfSkirtingHeight = skirtingHeight;
				}

				if (backwardRoomName == roomName) {
					isBackwardRoomExist = true;
					wallbSkirtingMaterialNo = skirtingNo;
					wallbSkirtingHeight = skirtingHeight;
				}
			}

			// Blanking the name marks that side as exterior, which selects the "out" material and
			// one-face handling.
			if(!isForwardRoomExist){
				forwardRoomName = string.Empty;
			}
			
			if(!isBackwardRoomExist){
				backwardRoomName = string.Empty;
			}

			// Either face without its own material number gets the fixed default.
			string realwbMaterialNo = "01ca25266d1a11e7b62200163e0e72dc";
			string realwfMaterialNo = "01ca25266d1a11e7b62200163e0e72dc";
			
			if (data ["walls"] [i] ["backwardMaterialNo"] != null) {
				realwbMaterialNo = data ["walls"] [i] ["backwardMaterialNo"].ValueAsString ();
			}
						
			if (data ["walls"] [i] ["forwardMaterialNo"] != null) {
				realwfMaterialNo = data ["walls"] [i] ["forwardMaterialNo"].ValueAsString ();
			}

			List<Vector3> wallPoints = GetWallPoints (data, i);
			Vector3 startPos = wallPoints [0];
			Vector3 endPos = wallPoints [1];

			//只有一侧有房间的墙体
			bool needOneFace = true;
			bool needReverseFace = false;
			// A wall with rooms on both sides is drawn with two-sided treatment.
			if (forwardRoomName.Length > 0 && backwardRoomName.Length > 0) {
				needOneFace = false;
			}

			if (needOneFace) {
				for(int j = 0;j < data ["rooms"].Count;j++){
					
					//同样需要做房间凸包检测
					JsonData ydata = data ["rooms"] [j] ["points"];
					// For a one-sided wall, each room outline is searched for an edge matching the
					// wall, with a 1 mm tolerance; room y is negated to compare against scene z.
					int ydataCount = ydata.Count;
					int indexOfDataInRoom = IndexOfJsonDataInWhichRooms(ydata);
					if(indexOfDataInRoom >= 0){
						ydataCount = worldRoomAllClosePoints [indexOfDataInRoom].Count;
					}
					
					bool isFindSameSymbolOfWall = false;
					
					for(int k = 0;k < ydataCount;k++){
						
						float X,Y,X_2,Y_2,X_3,Y_3;
						
						if (indexOfDataInRoom >= 0) {
							X = worldRoomAllClosePoints [indexOfDataInRoom] [k].x;
							Y = worldRoomAllClosePoints [indexOfDataInRoom] [k].y;
							
							X_2 = worldRoomAllClosePoints [indexOfDataInRoom] [(k+1) % ydataCount].x;
							Y_2 = worldRoomAllClosePoints [indexOfDataInRoom] [(k+1) % ydataCount].y;

							X_3 = worldRoomAllClosePoints [indexOfDataInRoom] [(k + ydataCount - 1) % ydataCount].x;
							Y_3 = worldRoomAllClosePoints [indexOfDataInRoom] [(k + ydataCount - 1) % ydataCount].y;
							
						} else {
							X = ydata [k] ["x"].ValueAsFloat () * 0.01f;
							Y = -ydata [k] ["y"].ValueAsFloat () * 0.01f;
							
							X_2 = ydata [(k + 1) % ydataCount] ["x"].ValueAsFloat () * 0.01f;
							Y_2 = -ydata [(k + 1) % ydataCount] ["y"].ValueAsFloat () * 0.01f;

							X_3 = ydata [(k + ydataCount - 1) % ydataCount] ["x"].ValueAsFloat () * 0.01f;
							Y_3 = -ydata [(k + ydataCount - 1) % ydataCount] ["y"].ValueAsFloat () * 0.01f;
						}
						
						//起点与房间某点重合
						if(Mathf.Abs(startPos.x - X) < 0.001f &&  Mathf.Abs(startPos.z - Y) < 0.001f){
							//终点与下一个点重合
							if(Mathf.Abs(endPos.x - X_2) < 0.001f &&  Mathf.Abs(endPos.z - Y_2) < 0.001f){
								// The wall runs the same way as the room outline's next edge.
								isFindSameSymbolOfWall = true;
							}else if(Mathf.Abs(endPos.x - X_3) < 0.001f &&  Mathf.Abs(endPos.z - Y_3) < 0.001f){
								isFindSameSymbolOfWall = true;
								// The wall's end is the outline's previous point, so the wall runs
								// against the outline and its faces are reversed.
								needReverseFace = true;
							}

							// The search in this room ends at the first point matching the wall's
							// start, whether or not the end matched.
							break;
						}
					}
					
					if(isFindSameSymbolOfWall){
						break;
					}
				}
			}

			// Other walls meeting this one at its start and end, keyed by a direction pointing
			// away from the shared corner and valued by their thickness. Unity's Vector3 == is
			// approximate, and two walls with the same direction from one corner would make Add
			// throw.
			Dictionary<Vector3,float> findStartWalls = new Dictionary<Vector3, float> ();
			Dictionary<Vector3,float> findStopWalls = new Dictionary<Vector3, float>();

			for (int j = 0; j < data ["walls"].Count; j++) {
				if (j == i) {
					continue;
				}

				List<Vector3> wallPointsOfOther = GetWallPoints (data, j);
				Vector3 startPosOfOther = wallPointsOfOther [0];
				Vector3 stopPosOfOther = wallPointsOfOther [1];

				float lengthOfOther = data ["walls"] [j] ["length"].ValueAsFloat () * 0.01f;

				if (startPosOfOther == startPos || stopPosOfOther == startPos) {
					// For a wall touching at its stop point the vector is flipped, so it always
					// points away from the shared corner.
					Vector3 vectorOfOtherWall1 = stopPosOfOther - startPosOfOther;
					if(stopPosOfOther == startPos){
						vectorOfOtherWall1 = -vectorOfOtherWall1;
					}
					findStartWalls.Add (vectorOfOtherWall1,lengthOfOther);
				}

				if (startPosOfOther == endPos || stopPosOfOther == endPos) {
					// The same normalisation at the far end: the vector always runs from the
					// shared end point toward the other wall's far corner.
					Vector3 vectorOfOtherWall2 = startPosOfOther - stopPosOfOther;
					if(startPosOfOther == endPos){
						vectorOfOtherWall2 = -vectorOfOtherWall2;
					}
					findStopWalls.Add (vectorOfOtherWall2,lengthOfOther);
				}
			}

			//多于两面相连墙体时只保留角度最小和最大的两面
			if (findStartWalls.Count >= 2) {
				// Angles are measured from this wall's direction, counter-clockwise as seen from
				// above: acos gives 0..π, and a negative cross product maps it into π..2π.
				Vector3 v1 = endPos - startPos;

				List<KeyValuePair<Vector3,float>> wallDates = new List<KeyValuePair<Vector3, float>> (findStartWalls);
				wallDates.Sort (delegate(KeyValuePair<Vector3,float> s1, KeyValuePair<Vector3,float> s2) {
					Vector3 v2_1 = s1.Key;
					float angle_1 = Mathf.Acos(Vector3.Dot(v1.normalized,v2_1.normalized));
					// Reference (1, 0, 0): a wall along (0, 0, 1) gets π/2, one along (-1, 0, 0)
					// gets π, and one along (0, 0, -1) gets 3π/2. With all three present, π/2 and
					// 3π/2 are kept.
					if(v1.x * v2_1.z - v1.z * v2_1.x < 0){
						angle_1 = Mathf.PI * 2 - angle_1;
					}
					
					Vector3 v2_2 = s2.Key;
					float angle_2 = Mathf.Acos(Vector3.Dot(v1.normalized,v2_2.normalized));
					if(v1.x * v2_2.z - v1.z * v2_2.x < 0){
						angle_2 = Mathf.PI * 2 - angle_2;
					}
					//相等只出现于相同的墙上向前向后情况
					if(angle_1 == 0){
						// A zero angle is treated as a straight continuation, π.
						angle_1 = Mathf.PI;
					}
					if(angle_2 == 0){
						angle_2 = Mathf.PI;
					}
					if (angle_1 == angle_2) {
						return 0;
					} else {
						return angle_1 > angle_2 ? 1 : -1;
					}
				});

				// After the ascending sort, wallDates[0], stored in max, has the smallest angle
				// and the last entry, stored in min, the largest. Re-adding puts the smaller first
				// in insertion order, and CreateTopWallPart reads entries by position with
				// ElementAt.
				KeyValuePair<Vector3,float> max = wallDates [0];
				KeyValuePair<Vector3,float> min = wallDates [wallDates.Count - 1];
				findStartWalls.Clear ();
				findStartWalls.Add (max.Key, max.Value);
				findStartWalls.Add (min.Key, min.Value);
			}
			
			if (findStopWalls.Count >= 2) {
				// The far end is sorted against the same start-to-end direction.
				Vector3 v1 = endPos - startPos;

				List<KeyValuePair<Vector3,float>> wallDates = new List<KeyValuePair<Vector3, float>> (findStopWalls);
				wallDates.Sort (delegate(KeyValuePair<Vector3,float> s1, KeyValuePair<Vector3,float> s2) {
					Vector3 v2_1 = s1.Key;
					float angle_1 = Mathf.Acos(Vector3.Dot(v1.normalized,v2_1.normalized));
					if(v1.x * v2_1.z - v1.z * v2_1.x < 0){
						angle_1 = Mathf.PI * 2 - angle_1;
					}
					
					Vector3 v2_2 = s2.Key;
					float angle_2 = Mathf.Acos(Vector3.Dot(v1.normalized,v2_2.normalized));
					if(v1.x * v2_2.z - v1.z * v2_2.x < 0){
						angle_2 = Mathf.PI * 2 - angle_2;
					}
					//相等只出现于相同的墙上向前向后情况
					if(angle_1 == 0){
						angle_1 = Mathf.PI;
					}
					if(angle_2 == 0){
						angle_2 = Mathf.PI;
					}
					if (angle_1 == angle_2) {
						return 0;
					} else {
						return angle_1 > angle_2 ? 1 : -1;
					}
				});
				
				// As at the start: entry 0 is the smallest angle and the last entry the largest.
				KeyValuePair<Vector3,float> max = wallDates [0];
				KeyValuePair<Vector3,float> min = wallDates [wallDates.Count - 1];
				findStopWalls.Clear ();
				findStopWalls.Add (max.Key, max.Value);
				findStopWalls.Add (min.Key, min.Value);
			}

			//一种防渲染错乱手段
			if (findStartWalls.Count == 0 || findStopWalls.Count == 0) {
				// A wall with a free end is drawn with both faces.
				needOneFace = false;
			}

			//渲染层的特异性
			needReverseFace = !needReverseFace;

			// needReverseFace is inverted just before this call, so the builders receive the
			// opposite of the value found above.
			CreateWall (ID, startPos, endPos, height, width, findStartWalls, findStopWalls, 
				forwardRoomName, realwfMaterialNo, wallfSkirtingMaterialNo, wallfSkirtingHeight, 
				backwardRoomName, realwbMaterialNo, wallbSkirtingMaterialNo, wallbSkirtingHeight, 
				needOneFace, needReverseFace);
		}
	}

	//创建墙体
	private void CreateWall(string ID, Vector3 startPos, Vector3 endPos, float height, float width,Dictionary<Vector3,float> findStartWalls,Dictionary<Vector3,float> findStopWalls,
		string forwardRoomName, string forwardMaterialNo,string forwardRoomSkirtingMaterialNo, float forwardRoomSkirtingHeight,
		string backwardRoomName, string backwardMaterialNo, string backwardRoomSkirtingMaterialNo, float backwardRoomSkirtingHeight,
		bool needOneFace, bool needReverseFace){
		// Builds the top piece with mitred corners, then the two long faces fitted to those
		// corners, a solid collider box, and corner markers, all under "wall-ID".
		GameObject wall = new GameObject ("wall-" + ID);
		wall.transform.parent = wallLayer.transform;

		//1.生成侧边切割
		Vector3 deltaWidth = (endPos - startPos).normalized;
		// Half the thickness along the wall's direction.
		deltaWidth *= width / 2;

		// Perpendicular to the wall in the ground plane: a wall from (0, 0) to (4, 0) with
		// thickness 0.24 gives v_f = (0, 0, -0.12).
		Vector3 v_f11 = new Vector3 ((endPos - startPos).z, (endPos - startPos).y, -(endPos - startPos).x);
		Vector3 v_f = v_f11.normalized;
		v_f *= width / 2;
		
		// Returns eight floats: the two start corners (startX, startZ) and (endX, endZ), then the
		// two end corners (startStopX, startStopZ) and (endStopX, endStopZ).
		float[] startOrEndPos = CreateTopWallPart (wall, startPos, endPos, height, deltaWidth, v_f,findStartWalls,findStopWalls,needOneFace);
		
		//2.生成前面的切割
		Vector3 v2 = deltaWidth;

		float startX = startOrEndPos[0];
		float startZ = startOrEndPos[1];
		
		// Offsets are recomputed so that startPos + v_f - deltaWidth lands exactly on corner
		// (startX, startZ) chosen by the top piece.
		deltaWidth = new Vector3 (startPos.x + v_f.x - startX, startPos.y, startPos.z + v_f.z - startZ);

		float endX = startOrEndPos[6];
		float endZ = startOrEndPos[7];
		
		// Likewise endPos + v_f + v2 lands on (startStopX, startStopZ), so the forward face spans
		// those two corners.
		v2 = new Vector3 (startOrEndPos[4] - endPos.x - v_f.x, endPos.y, startOrEndPos[5] - endPos.z - v_f.z);

		CreateForwardWallPart (wall, startPos, endPos, height, deltaWidth, v2, v_f,forwardRoomName,forwardMaterialNo,forwardRoomSkirtingMaterialNo,forwardRoomSkirtingHeight,needOneFace,needReverseFace);

		//后面的切割
		startX = startOrEndPos[2];
		startZ = startOrEndPos[3];
		
		// The backward face runs from (endX, endZ) to (endStopX, endStopZ), reached through
		// startPos - v_f and endPos - v_f.
		deltaWidth = new Vector3 (startPos.x - v_f.x - startX, startPos.y, startPos.z - v_f.z - startZ);

		endX = startOrEndPos[4];
		endZ = startOrEndPos[5];
		
		v2 = new Vector3 (startOrEndPos[6] - endPos.x + v_f.x, endPos.y, startOrEndPos[7] - endPos.z + v_f.z);

		CreateBackwardWallPart (wall, startPos, endPos, height, deltaWidth, v2, v_f,backwardRoomName,backwardMaterialNo,backwardRoomSkirtingMaterialNo,backwardRoomSkirtingHeight,needOneFace,needReverseFace);

		// A non-trigger box on the "Wall" layer provides solid collision for the whole wall.
		GameObject boxObj = new GameObject ("box");
		boxObj.transform.parent = wall.transform;
		boxObj.layer = LayerMask.NameToLayer ("Wall");

		Vector3 avgPos = (startPos + endPos) / 2;
		boxObj.transform.position = avgPos;

		// The signed angle from +x to the wall, used as the yaw of the collider box. A positive yaw
		// turns +x towards -z, hence the negated z.
		float angleOfWall = Mathf.Atan2 (-(endPos - startPos).z, (endPos - startPos).x);
		float degreeOfWall = angleOfWall * 180 / Mathf.PI;
		boxObj.transform.rotation = Quaternion.Euler (new Vector3 (0, degreeOfWall, 0));

		//创建BoxCollider
		BoxCollider boxCollider = boxObj.AddComponent<BoxCollider>();
		boxCollider.isTrigger = false;
		
		boxCollider.center = new Vector3(0, height / 2, 0);
		// Length along the wall, full height, and thickness across it, raised by half the height
		// so the box stands on the ground.
		boxCollider.size = new Vector3((endPos - startPos).magnitude, height, width);

		GameObject startConner = new GameObject ("startConner");
		// The count of joined walls is appended, such as "startConner2"; GetWallStartPos matches
		// on the prefix only.
		startConner.name +=  string.Format("{0}",findStartWalls.Count);
		startConner.transform.position = startPos;
		startConner.transform.parent = wall.transform;

        GameObject endConner = new GameObject ("endConner");
		endConner.name += string.Format("{0}",findStopWalls.Count);
        endConner.transform.position = endPos;
		endConner.transform.parent = wall.transform;
	}

	//计算三角形的法线
	private Vector3 CalTriNormal(Vector3 ver1, Vector3 ver2, Vector3 ver3)
	{
		// Crosses the edge vectors (v1 - v2) and (v2 - v3) and negates the result. The points
		// (0,0,0), (0,1,0) and (1,1,0) give (0, 0, -1), negated to (0, 0, 1).
		Vector3 normal;
		normal = new Vector3();
		
		Vector3 d12 = ver1 - ver2;//1->2
		Vector3 d23 = ver2 - ver3;//2->3
		//在3D空间中，有Cross运算：两个相邻的方向的叉积，得到法线
		normal = Vector3.Cross(d12, d23).normalized;
		//面的方向各有不同，这个方向需要仔细确认
		normal = -normal;
		
		return normal;
	}

	//创建墙体(前)
	private void CreateForwardWallPart(GameObject wall, Vector3 startPos, Vector3 endPos, float height, Vector3 v1, Vector3 v2,Vector3 v_f,
		string forwardRoomName,string forwardMaterialNo,string forwardRoomSkirtingMaterialNo, float forwardRoomSkirtingHeight,bool needOneFace, bool needReverseFace)
	{
		// Builds the forward face and, when a skirting height is set, a skirting strip in front of
		// it.
		string namePrefix = "forwardWall";

		Material material = outWallMaterial;
		if (forwardRoomName.Length > 0) {
			material = inWallMaterial;
		}
		//防止重叠的第二模式
		if (needOneFace) {
			// The OneFace variants replace the regular ones when needOneFace is set, still split
			// by whether a room is on this side.
			material = outWallMaterial_OneFace;
			if(forwardRoomName.Length > 0) {
				material = inWallMaterial_OneFace;
			}
		}

		List<Vector3> vertics = new List<Vector3> ();		
		
		// The order is bottom-start, top-start, top-end, bottom-end, which GetMeshTriangles turns
		// into two triangles.
		vertics.Add (new Vector3 (startPos.x + v_f.x - v1.x, startPos.y, startPos.z + v_f.z - v1.z));
		vertics.Add (new Vector3 (startPos.x + v_f.x - v1.x, startPos.y + height, startPos.z + v_f.z - v1.z));
		
		vertics.Add (new Vector3 (endPos.x + v_f.x + v2.x, endPos.y + height, endPos.z + v_f.z + v2.z));
		vertics.Add (new Vector3 (endPos.x + v_f.x + v2.x, endPos.y, endPos.z + v_f.z + v2.z));

		// The normal is taken before any reversal, so reversing changes only the winding and not
		// the normal.
		Vector3 normal = CalTriNormal(vertics[0],vertics[1],vertics[2]);

		if(needReverseFace){
			vertics.Reverse ();
		}

		float MaxU =  Mathf.Sqrt( Mathf.Pow( (vertics [2].x - vertics [0].x), 2) + Mathf.Pow((vertics [2].z - vertics [0].z), 2));
		float MaxV =  (vertics [2].y - vertics [0].y);
		
		// The wall face receives a WallColliderCheck because needWallColliderCheck is true.
		GameObject obj = CreateVRectWall(wall,namePrefix,vertics.ToArray(), material, MaxU, MaxV,normal,true,needOneFace);

		if (forwardMaterialNo.Length > 0) {

			MeshRenderer mr = obj.GetComponent<MeshRenderer> ();
			// The callback may run inside LoadFileToDo or later, once a download completes.
			LoadFileToDo (forwardMaterialNo, "top.png",(byte[] bytes)=>{
				string realNo = SelfPlayerPrefs.GetInstance.GetString(forwardMaterialNo);
				Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d) {
					mr.material.SetTexture ("_Diffuse", tex2d);
				}

				//侧面材质检测
				for(int i = 0;i < obj.transform.parent.childCount;i++){
					// When the texture arrives, the start and end caps named "forwardSideWall" are
					// updated with the face's realVF and the new texture.
					Transform t = obj.transform.parent.GetChild (i);
					if (t.name == "forwardSideWall") {
						SideWallCheck swc = t.GetComponent<SideWallCheck> ();
						if (swc != null) {
							swc.CheckRealVF (obj.GetComponent<WallColliderCheck> ().realVF, tex2d);
						}
					}
				}
			});
		}

		if (forwardRoomSkirtingHeight > 0) {
			// The skirting repeats the same quad, cut down to the skirting height.
			height = forwardRoomSkirtingHeight;

			vertics.Clear ();		

			vertics.Add (new Vector3 (startPos.x + v_f.x - v1.x, startPos.y, startPos.z + v_f.z - v1.z));
			vertics.Add (new Vector3 (startPos.x + v_f.x - v1.x, startPos.y + height, startPos.z + v_f.z - v1.z));
			
			vertics.Add (new Vector3 (endPos.x + v_f.x + v2.x, endPos.y + height, endPos.z + v_f.z + v2.z));
			vertics.Add (new Vector3 (endPos.x + v_f.x + v2.x, endPos.y, endPos.z + v_f.z + v2.z));
			
			normal = CalTriNormal(vertics[0],vertics[1],vertics[2]);
			if(needReverseFace){
				vertics.Reverse ();
			}
			
			MaxU =  Mathf.Sqrt( Mathf.Pow( (vertics [2].x - vertics [0].x), 2) + Mathf.Pow((vertics [2].z - vertics [0].z), 2));
			MaxV =  (vertics [2].y - vertics [0].y);
			
			// Pushed 1 mm along the normal so it does not share a plane with the wall face.
			GameObject obj2 = CreateVRectWall(wall,"forwardRoomSkirting",vertics.ToArray(), material, MaxU, MaxV,normal,true,needOneFace);

			//踢脚线沿法线略微外移
			obj2.transform.localPosition += normal * 0.001f;

			if (forwardRoomSkirtingMaterialNo.Length > 0) {
				MeshRenderer mr = obj2.GetComponent<MeshRenderer> ();
				LoadFileToDo (forwardRoomSkirtingMaterialNo, "top.png",(byte[] bytes)=>{
					string realNo = SelfPlayerPrefs.GetInstance.GetString(forwardRoomSkirtingMaterialNo);
					Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
					if (tex2d) {
						mr.material.SetTexture ("_Diffuse", tex2d);
					}
				});
			}
		}
	}

	//创建墙体(后)
	private void CreateBackwardWallPart(GameObject wall, Vector3 startPos, Vector3 endPos, float height, Vector3 v1, Vector3 v2,Vector3 v_f,
		string backwardRoomName, string backwardMaterialNo,string backwardRoomSkirtingMaterialNo, float backwardRoomSkirtingHeight,bool needOneFace, bool needReverseFace)
	{
		// Mirrors the forward builder on the -v_f side with the negated normal; the skirting is
		// pushed 1 mm the other way.
		string namePrefix = "backwardWall";
		Material material = outWallMaterial;
		if (backwardRoomName.Length > 0) {
			material = inWallMaterial;
		}
		if (needOneFace) {
			material = outWallMaterial_OneFace;
			if(backwardRoomName.Length > 0) {
				material = inWallMaterial_OneFace;
			}
		}

		List<Vector3> vertics = new List<Vector3> ();		
		
		// The same corner order as the forward face, offset by -v_f.
		vertics.Add (new Vector3 (startPos.x - v_f.x - v1.x, startPos.y, startPos.z - v_f.z - v1.z));
		vertics.Add (new Vector3 (startPos.x - v_f.x - v1.x, startPos.y + height, startPos.z - v_f.z - v1.z));
		
		vertics.Add (new Vector3 (endPos.x - v_f.x + v2.x, endPos.y + height, endPos.z - v_f.z + v2.z));
		vertics.Add (new Vector3 (endPos.x - v_f.x + v2.x, endPos.y, endPos.z - v_f.z + v2.z));

		Vector3 normal = CalTriNormal(vertics[0],vertics[1],vertics[2]);

		if (needReverseFace) {
			vertics.Reverse ();
		}

		float MaxU =  Mathf.Sqrt( Mathf.Pow( (vertics [2].x - vertics [0].x), 2) + Mathf.Pow((vertics [2].z - vertics [0].z), 2));
		float MaxV =  (vertics [2].y - vertics [0].y);
		
		// The negated normal makes the backward face point away from the forward one.
		GameObject obj = CreateVRectWall(wall,namePrefix,vertics.ToArray(), material, MaxU, MaxV,-normal,true,needOneFace);

		if (backwardMaterialNo.Length > 0) {
			
			MeshRenderer mr = obj.GetComponent<MeshRenderer> ();
			LoadFileToDo (backwardMaterialNo, "top.png",(byte[] bytes)=>{
				string realNo = SelfPlayerPrefs.GetInstance.GetString(backwardMaterialNo);
				Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
				if (tex2d) {
					mr.material.SetTexture ("_Diffuse", tex2d);
				}

				//侧面材质检测
				for(int i = 0;i < obj.transform.parent.childCount;i++){
					Transform t = obj.transform.parent.GetChild (i);
					if (t.name == "backwardSideWall") {
						SideWallCheck swc = t.GetComponent<SideWallCheck> ();
						if (swc != null) {
							swc.CheckRealVF (obj.GetComponent<WallColliderCheck> ().realVF, tex2d);
						}
					}
				}
			});
		}

		if (backwardRoomSkirtingHeight > 0) {
			height = backwardRoomSkirtingHeight;
			
			vertics.Clear ();		
			
			vertics.Add (new Vector3 (startPos.x - v_f.x - v1.x, startPos.y, startPos.z - v_f.z - v1.z));
			vertics.Add (new Vector3 (startPos.x - v_f.x - v1.x, startPos.y + height, startPos.z - v_f.z - v1.z));
			
			vertics.Add (new Vector3 (endPos.x - v_f.x + v2.x, endPos.y + height, endPos.z - v_f.z + v2.z));
			vertics.Add (new Vector3 (endPos.x - v_f.x + v2.x, endPos.y, endPos.z - v_f.z + v2.z));
			
			normal = CalTriNormal(vertics[0],vertics[1],vertics[2]);
			if(needReverseFace){
				vertics.Reverse ();
			}
			
			MaxU =  Mathf.Sqrt( Mathf.Pow( (vertics [2].x - vertics [0].x), 2) + Mathf.Pow((vertics [2].z - vertics [0].z), 2));
			MaxV =  (vertics [2].y - vertics [0].y);
			
			// Skirting for the backward side, at the skirting height and with the negated normal.
			GameObject obj2 = CreateVRectWall(wall,"backwardRoomSkirting",vertics.ToArray(), material, MaxU, MaxV,-normal,true,needOneFace);
			
			//踢脚线沿法线略微外移
			obj2.transform.localPosition -= normal * 0.001f;

			if (backwardRoomSkirtingMaterialNo.Length > 0) {
				MeshRenderer mr = obj2.GetComponent<MeshRenderer> ();
				LoadFileToDo (backwardRoomSkirtingMaterialNo, "top.png",(byte[] bytes)=>{
					string realNo = SelfPlayerPrefs.GetInstance.GetString(backwardRoomSkirtingMaterialNo);
					Texture2D tex2d = TextureCache.GetInstance.GetModelTexture2D(realNo, "top.png", bytes);
					if (tex2d) {
						mr.material.SetTexture ("_Diffuse", tex2d);
					}
				});
			}
		}
	}

	//创建墙体顶部
	private float[] CreateTopWallPart(GameObject wall, Vector3 startPos, Vector3 endPos, float height, Vector3 v1, Vector3 v_f,Dictionary<Vector3,float> findStartWalls,Dictionary<Vector3,float> findStopWalls,bool needOneFace)
	{
		// Computes the mitred corner points at both ends, then builds the top and bottom hexagon
		// caps, a black 2D top on the "2DTopWall" layer, and four end-cap quads. delta is the full
		// thickness.
		float delta = v_f.magnitude * 2;
		
		// Default corners are square: startPos ± v_f, used when no wall joins or the joining wall
		// is collinear.
		float startX = startPos.x - v_f.x;
		float startZ = startPos.z - v_f.z;
		float endX = startPos.x + v_f.x;
		float endZ = startPos.z + v_f.z;
		
		for (int i = 0; i < findStartWalls.Count; i++) {
			KeyValuePair<Vector3,float> pair = findStartWalls.ElementAt (i);
			
			Vector3 v1Temp = endPos - startPos;
			// The blend weight is this wall's thickness over the other wall's, so for equal
			// thicknesses newDir is the bisector of the two directions.
			float ratio = delta / pair.Value;
			Vector3 otherWallDir = pair.Key;
			// A wall (1, 0, 0) meeting another along (0, 0, 1), both 0.24 thick, gives newDir =
			// (1, 0, 1)/√2 at 45°.
			Vector3 newDir = (v1Temp.normalized + otherWallDir.normalized * ratio).normalized;

			//方向修正
			if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x < 0) {
				newDir = -newDir;
			}

			float angle = Mathf.Acos (Vector3.Dot (v1Temp.normalized, newDir.normalized));
			
			// Distance along newDir to reach the face line at half thickness: 0.12 / sin 45° ≈
			// 0.170, which places the corner at startPos + (0.12, 0, 0.12).
			float Ytemp = delta / 2 / Mathf.Sin (angle);	
			
			// Clamped below by half the thickness and above by the smaller of this wall's length
			// and the other wall's thickness.
			Ytemp = Mathf.Max (delta / 2, Mathf.Min (Mathf.Min (Ytemp, (startPos - endPos).magnitude), pair.Value));

			//消除误差
			if (Mathf.Abs (v1Temp.x) < 0.001f) {
				// Tiny components are zeroed so that the collinear test below sees an exact zero
				// cross product.
				v1Temp.x = 0;
			}
			if (Mathf.Abs (v1Temp.z) < 0.001f) {
				v1Temp.z = 0;
			}
			if (Mathf.Abs (otherWallDir.x) < 0.001f) {
				otherWallDir.x = 0;
			}
			if (Mathf.Abs (otherWallDir.z) < 0.001f) {
				otherWallDir.z = 0;
			}


			// With one joining wall, both start corners move: one to +newDir × Ytemp and the other
			// to the opposite point, (-0.12, -0.12) from startPos in the example.
			if (findStartWalls.Count == 1) {
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					startX = startPos.x + newDir.x * Ytemp;
					startZ = startPos.z + newDir.z * Ytemp;
				
					endX = startPos.x - newDir.x * Ytemp;
					endZ = startPos.z - newDir.z * Ytemp;
				}
			} else if (i == 0) {
				// With two joining walls, entry 0 sets the first corner and entry 1 the second; a
				// collinear join keeps the square default.
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					startX = startPos.x + newDir.x * Ytemp;
					startZ = startPos.z + newDir.z * Ytemp;
				} else {
					startX = startPos.x - v_f.x;
					startZ = startPos.z - v_f.z;
				}
			} else {
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					endX = startPos.x - newDir.x * Ytemp;
					endZ = startPos.z - newDir.z * Ytemp;
				} else {
					endX = startPos.x + v_f.x;
					endZ = startPos.z + v_f.z;
				}
			}
		}			
		
		// The far end is handled the same way with the wall direction reversed, start minus end.
		float endStopX = endPos.x + v_f.x;
		float endStopZ = endPos.z + v_f.z;
		
		float startStopX = endPos.x - v_f.x;
		float startStopZ = endPos.z - v_f.z;
		
		for (int i = 0; i < findStopWalls.Count; i++) {
			KeyValuePair<Vector3,float> pair = findStopWalls.ElementAt (i);
			
			Vector3 v1Temp = startPos - endPos;
			float ratio = delta / pair.Value;
			Vector3 otherWallDir = pair.Key;
			Vector3 newDir = (v1Temp.normalized + otherWallDir.normalized * ratio).normalized;

			//方向修正
			if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x < 0) {
				newDir = -newDir;
			}

			float angle = Mathf.Acos (Vector3.Dot (v1Temp.normalized, newDir.normalized));
			
			float Ytemp = delta / 2 / Mathf.Sin (angle);//等腰三角形的高，非常重要	
			
			Ytemp = Mathf.Max (delta / 2, Mathf.Min (Mathf.Min (Ytemp, (startPos - endPos).magnitude), pair.Value));

			//消除误差
			if (Mathf.Abs (v1Temp.x) < 0.001f) {
				v1Temp.x = 0;
			}
			if (Mathf.Abs (v1Temp.z) < 0.001f) {
				v1Temp.z = 0;
			}
			if (Mathf.Abs (otherWallDir.x) < 0.001f) {
				otherWallDir.x = 0;
			}
			if (Mathf.Abs (otherWallDir.z) < 0.001f) {
				otherWallDir.z = 0;
			}
				
			if (findStopWalls.Count == 1) {
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					startStopX = endPos.x - newDir.x * Ytemp;
					startStopZ = endPos.z - newDir.z * Ytemp;
				
					endStopX = endPos.x + newDir.x * Ytemp;
					endStopZ = endPos.z + newDir.z * Ytemp;
				}
			}else if (i == 0) {
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					startStopX = endPos.x - newDir.x * Ytemp;
					startStopZ = endPos.z - newDir.z * Ytemp;
				} else {
					startStopX = endPos.x - v_f.x;
					startStopZ = endPos.z - v_f.z;
				}
			} else {
				if (v1Temp.x * otherWallDir.z - v1Temp.z * otherWallDir.x != 0) {
					endStopX = endPos.x + newDir.x * Ytemp;
					endStopZ = endPos.z + newDir.z * Ytemp;
				} else {
					endStopX = endPos.x + v_f.x;
					endStopZ = endPos.z + v_f.z;
				}
			}
		}

		//调换位置
		float angle_1 = (startPos.x - endX)*(endZ - endStopZ) - (startPos.z - endZ)*(endX - endStopX);
		// angle_1 and angle_2 are 2D cross products on the two long edges of the outline. Opposite
		// signs mean the corners as paired would make the outline cross itself, so the end-side
		// corners are swapped.
		float angle_2 = (endPos.x - startStopX)*(startStopZ - startZ) - (endPos.z - startStopZ)*(startStopX - startX);

		//相交
		if (angle_1 * angle_2 < 0) {
			float tempZ = 0;
			tempZ = endStopX;
			endStopX = startStopX;
			startStopX = tempZ;
			
			tempZ = endStopZ;
			endStopZ = startStopZ;
			startStopZ = tempZ;
		}

		// Hexagon order: start corner, start point, other start corner, then end corner, end
		// point, other end corner; GetInnerRoomVertexs indexes these positions.
		Vector3[] vector = new Vector3[] {
			new Vector3(startX,startPos.y + height,startZ),
			new Vector3(startPos.x,startPos.y + height,startPos.z),
			new Vector3(endX,startPos.y + height,endZ),
			
			new Vector3(endStopX,endPos.y + height,endStopZ),
			new Vector3(endPos.x,endPos.y + height,endPos.z),
			new Vector3(startStopX,endPos.y + height,startStopZ)
		};
		
		GameObject go = new GameObject ("topWall");
		go.transform.parent = wall.transform;
		MeshFilter mf = go.AddComponent<MeshFilter> ();
		mf.mesh.vertices = vector;
		
		// UVs are the plain x and z, as on the floor.
		Vector2[] uv = new Vector2[vector.Length];
		for (int i = 0; i < vector.Length; i++) {
			uv [i].x = vector [i].x;
			uv [i].y = vector [i].z;
		}
		mf.mesh.uv = uv;

		//三角剖分
		List<int> triangles = new List<int>();
		Vector2[] contour2D_0 = new Vector2[vector.Length];
		for(int i = 0;i < vector.Length;i++){
			contour2D_0[i] = new Vector2(vector[i].x, vector[i].z);
		}
		TrianglesProcess(contour2D_0,ref triangles);
		mf.mesh.triangles = triangles.ToArray();

		//同色层不再产生阻碍视觉
		MeshRenderer mr = go.AddComponent<MeshRenderer> ();
		// Grey single-sided material shared by the top and bottom caps.
		Material mat = new Material (Shader.Find ("Shader Forge/GameShader_OneFace"));
		mat.color = new Color(0.5f,0.5f,0.5f);
		mr.material = mat;
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

		//2D顶部
		GameObject go_2 = new GameObject ("2D");
		// A black copy of the top cap with the same mesh data, for the 2D view's wall layer.
		go_2.layer = LayerMask.NameToLayer ("2DTopWall");
		go_2.transform.parent = wall.transform;
		MeshFilter mf_2 = go_2.AddComponent<MeshFilter> ();
		mf_2.mesh.vertices = vector;
		mf_2.mesh.uv = uv;
		mf_2.mesh.triangles = triangles.ToArray();

		MeshRenderer mr_2 = go_2.AddComponent<MeshRenderer> ();
		Material mat_2 = new Material (Shader.Find ("Sprites/Default"));
		mat_2.color = new Color(0,0,0);
		mr_2.material = mat_2;

		//创建底部
		vector = new Vector3[] {
			new Vector3(startX,startPos.y + groundoffsetY,startZ),
			new Vector3(startPos.x,startPos.y + groundoffsetY,startPos.z),
			new Vector3(endX,startPos.y + groundoffsetY,endZ),
			
			new Vector3(endStopX,endPos.y + groundoffsetY,endStopZ),
			new Vector3(endPos.x,endPos.y + groundoffsetY,endPos.z),
			new Vector3(startStopX,endPos.y + groundoffsetY,startStopZ)
		};
		
		// Same outline at the ground offset, sharing the top cap's UVs, triangles and material.
		GameObject go_1 = new GameObject ("buttomWall");
		go_1.transform.parent = wall.transform;
		MeshFilter mf_1 = go_1.AddComponent<MeshFilter> ();
		mf_1.mesh.vertices = vector;
		mf_1.mesh.uv = uv;
		mf_1.mesh.triangles = triangles.ToArray();
		
		//同色层不再产生阻碍视觉
		MeshRenderer mr_1 = go_1.AddComponent<MeshRenderer> ();
		mr_1.material = mat;
		mr_1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

		// Start caps: one quad from (startX, startZ) to the start point, named "forwardSideWall",
		// and one from the start point to (endX, endZ), named "backwardSideWall", facing back
		// along the wall.
		for (int moveType = 0; moveType < 2; moveType++) {

			string name = "forwardSideWall";

			vector = new Vector3[] {
				new Vector3(startX,startPos.y,startZ),
				new Vector3(startX,startPos.y + height,startZ),
				new Vector3(startPos.x,startPos.y + height,startPos.z),
				new Vector3(startPos.x,startPos.y,startPos.z),
			};

			if (moveType == 1) {
				name = "backwardSideWall";

				vector = new Vector3[] {
					new Vector3(startPos.x,startPos.y,startPos.z),
					new Vector3(startPos.x,startPos.y + height,startPos.z),
					new Vector3(endX,startPos.y + height,endZ),
					new Vector3(endX,startPos.y,endZ),
				};
			}

			float MaxU =  Mathf.Sqrt( Mathf.Pow( (vector [2].x - vector [0].x), 2) + Mathf.Pow((vector [2].z - vector [0].z), 2));
			float MaxV =  (vector [2].y - vector [0].y);
			
			GameObject obj = CreateVRectWall(wall,name,vector, null, MaxU, MaxV,-v1.normalized,false);
			// The cap keeps needOneFace; the face builders later pass it their realVF and texture
			// through CheckRealVF.
			obj.AddComponent<SideWallCheck> ().Init(needOneFace);
		}
		
		// End caps mirror the start caps at endPos, facing along the wall's direction.
		for (int moveType = 0; moveType < 2; moveType++) {

			string name = "forwardSideWall";

			vector = new Vector3[] {
				new Vector3(startStopX,endPos.y,startStopZ),
				new Vector3(startStopX,endPos.y + height,startStopZ),
				new Vector3(endPos.x,endPos.y + height,endPos.z),
				new Vector3(endPos.x,endPos.y,endPos.z),
			};

			if (moveType == 1) {
				name = "backwardSideWall";

				vector = new Vector3[] {
					new Vector3(endPos.x,endPos.y,endPos.z),
					new Vector3(endPos.x,endPos.y + height,endPos.z),
					new Vector3(endStopX,endPos.y + height,endStopZ),
					new Vector3(endStopX,endPos.y,endStopZ),
				};
			}
			
			float MaxU =  Mathf.Sqrt( Mathf.Pow( (vector [2].x - vector [0].x), 2) + Mathf.Pow((vector [2].z - vector [0].z), 2));
			float MaxV =  (vector [2].y - vector [0].y);
			
			GameObject obj = CreateVRectWall(wall,name,vector, null, MaxU, MaxV,v1.normalized,false);
			obj.AddComponent<SideWallCheck> ().Init(needOneFace);
		}
		
		// Packed in the order CreateWall reads: indices 0–1 and 4–5 feed the forward face, 2–3 and
		// 6–7 the backward face.
		float[] startOrEndPos = new float[]{startX,startZ,
			endX,endZ,
			startStopX,startStopZ,
			endStopX,endStopZ
		};
		
		return startOrEndPos;
	}

	//创建墙壁部分
	private GameObject CreateVRectWall(GameObject wall,string name, Vector3[] vertices, Material material, float uLengthMax, float vLengthMax,Vector3 normal,bool needWallColliderCheck,bool needOneFace = false) {
		// Wraps CreateVRectWallPart. Long faces also get a WallColliderCheck and pass its realVF
		// and current texture to the matching side caps.
		GameObject obj = CreateVRectWallPart(wall,name, vertices, material, uLengthMax, vLengthMax,normal);
		
		//将墙体打包并设置基本属性
		if (needWallColliderCheck) {
			obj.AddComponent<WallColliderCheck> ().Init(normal,needOneFace);

			//根据墙面同步侧面墙的材质和方向
			for(int i = 0;i < obj.transform.parent.childCount;i++){
				// The caps already exist because CreateTopWallPart runs before the faces. At this
				// point a face usually has no texture yet; the texture callbacks repeat the
				// update.
				Transform t = obj.transform.parent.GetChild (i);
				SideWallCheck swc = t.GetComponent<SideWallCheck> ();

				//存在侧边墙检测
				if (swc != null) {
					// Only a pairing of like names counts: forward face with forward caps,
					// backward with backward.
					Vector3 wcVF = obj.GetComponent<WallColliderCheck> ().realVF;
					Texture tex2d = obj.GetComponent<MeshRenderer>().material.GetTexture("_Diffuse");

					//如果obj是正面
					if (t.name == "forwardSideWall" && obj.name == "forwardWall") {
						swc.CheckRealVF (wcVF,tex2d);
					}

					//如果obj是反面
					if (t.name == "backwardSideWall" && obj.name == "backwardWall") {
						swc.CheckRealVF (wcVF,tex2d);
					}
				}
			}
		}
		return obj;
	}
	
	//创建墙壁部分
	private GameObject CreateVRectWallPart(GameObject wall,string name, Vector3[] vertices, Material material, float uLengthMax, float vLengthMax,Vector3 normal) {
		// Builds a single quad with UVs, triangles, a flat normal, a two-sided shadow mode and a
		// MeshCollider.
		GameObject go = new GameObject (name);
		go.transform.parent = wall.transform;
		MeshFilter mf = go.AddComponent<MeshFilter>();

		mf.mesh.vertices = vertices;
		// UVs are measured in units of 2 m from the first vertex: a 4 m by 2.8 m face spans U 0..2
		// and V 0..1.4.
		uLengthMax = 2;
		vLengthMax = 2;

		Vector2[] uv = new Vector2[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			// U is the horizontal distance from vertex 0 and V the height above it; Abs keeps
			// reversed faces positive.
			float U =  Mathf.Sqrt( Mathf.Pow( (vertices [i].x - vertices [0].x), 2) + Mathf.Pow((vertices [i].z - vertices [0].z), 2));
			float V =  (vertices [i].y - vertices [0].y);
			
			uv [i].x = Mathf.Abs(U / uLengthMax);
			uv [i].y = Mathf.Abs(V / vLengthMax);			
		}
		mf.mesh.uv = uv;
		
		List<int> result = new List<int> ();
		// The strip triangulation assumes the vertices run around a convex outline.
		bool isSuccess = GetMeshTriangles(vertices,ref result);
		if (!isSuccess) {
			Debug.Log ("获取triangles失败");
		}

		mf.mesh.triangles = result.ToArray();
		
		Vector3[] normals = new Vector3[vertices.Length];
		for(int i=0;i<vertices.Length;i++)
		{
			normals[i]=new Vector3(normal.x,normal.y,normal.z);
		}
		mf.mesh.normals=normals;
		MeshRenderer mr = go.AddComponent<MeshRenderer> ();
		// Side caps arrive with no material and get a new material made from a shader found by
		// name.
		if (!material) {
			Material eggmaterial = new Material(Shader.Find("Shader Forge/GameShader"));  
			mr.material = eggmaterial;
		} else {
			mr.material = material;
		}
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

		// The collider shares the rendered mesh, so clicks and rays hit exactly the visible face.
		MeshCollider mc = go.AddComponent<MeshCollider> ();
		mc.sharedMesh = mf.mesh;
		
		return go;
	}
	
	//提取资源
	private void LoadFileToDo(string no,string filename,Action<byte[]> action){
		// Resolves an item number to its asset folder and delivers the named file's bytes to the
		// action. The action may run before this method returns, or later from a coroutine, so
		// callers must not depend on either.
		string realNo = SelfPlayerPrefs.GetInstance.GetString (no);
		// An empty lookup means the number was never mapped. The action never runs, but during the
		// furniture stage the miss still advances progress, so the bar can finish.
		if (realNo == string.Empty) {
			if (maxLoadingFurnitureNum > 0) {
				nowLoadingFurnitureNum += 1;		//找不到资源也计入家具进度
			} 
			return;
		}

		//资源路径必须位于模型目录内
		string modelDir = Application.persistentDataPath + "/Model/";
		// An asset number whose resolved path leaves the Model folder is rejected and counted the
		// same way.
		if (!IsPathInsideFolder (modelDir, modelDir + realNo + "/" + filename)) {
			Debug.LogWarning ("Invalid asset no: " + realNo);
			if (maxLoadingFurnitureNum > 0) {
				nowLoadingFurnitureNum += 1;		//找不到资源也计入家具进度
			}
			return;
		}

		//下载优先路径
		bool isLocalFind = true;
		// Files in streaming assets are read through the WWW coroutine rather than
		// File.ReadAllBytes.
		string filepath = Application.streamingAssetsPath + "/Model/"+realNo+"/"+filename;
		
		if (File.Exists (filepath)) {
			StartCoroutine (LoadSelfFileToDo(filepath, no,action));
			return;
		}

		if (!File.Exists(filepath)) {
			// Next, the on-disk cache written by earlier downloads.
			filepath = Application.persistentDataPath + "/Model/"+realNo+"/"+filename;
		}
		
		if (!File.Exists(filepath)) {
			isLocalFind = false;
			filepath = "http://assets.example/deco/item/"+realNo+"/"+filename;
		}

		// A cached file is read synchronously and delivered at once.
		if (isLocalFind) {
			FileStream fsQ = new FileStream (filepath, FileMode.Open, FileAccess.Read);
			byte[] mybyte = new byte[fsQ.Length];
			fsQ.Read (mybyte, 0, (int)fsQ.Length);

			action.Invoke (mybyte);

			fsQ.Close ();
			fsQ.Dispose ();
			fsQ = null;
			mybyte = null;
		} else {
			// Missing locally: download it and cache the result in the persistent Model folder.
			StartCoroutine (LoadSelfFileToDo(filepath, no,action));
		}
	}

	//协程方式加载文件
	private IEnumerator LoadSelfFileToDo(string filepath, string no,Action<byte[]> action){

		if (!filepath.StartsWith ("http")) {
			filepath = filepath.Insert (0, "file://");
		}

		// A request for a URL already in flight waits until the first download has written the
		// file to the cache, checking once a second, and then reads it from disk. It gives up
		// when that download has ended without leaving the file.
		if (wwwDic.ContainsKey (filepath)) {
			//等待正在进行的下载完成
			while (true) {
				string filename = filepath.Substring (filepath.LastIndexOf ('/') + 1);
				string path = Application.persistentDataPath + "/Model/"+SelfPlayerPrefs.GetInstance.GetString(no)+"/" + filename;
                string path1 = path;
                // A request for a .jpg is also satisfied by a cached .pkm with the same base name.
                if (path1.EndsWith(".jpg"))
                {
                    path1 = path.Replace(".jpg", ".pkm");
                }
                if (File.Exists (path) || File.Exists(path1)) {
					FileStream fsQ = new FileStream (File.Exists (path) ? path : path1, FileMode.Open, FileAccess.Read);
					byte[] mybyte = new byte[fsQ.Length];
					fsQ.Read (mybyte, 0, (int)fsQ.Length);

					action.Invoke (mybyte);

					fsQ.Close ();
					fsQ.Dispose ();
					fsQ = null;
					mybyte = null;
					yield break;
				}
				// The first download ended without leaving a file, such as after an error, so this
				// request delivers nothing.
				if (!wwwDic.ContainsKey (filepath)) {
					yield break;
				}
				yield return new WaitForSeconds (1f);
            }
		}

		//2G/3G网络下弹窗提示用户(会出现弹窗重叠的情况)
		if (filepath.StartsWith ("http") && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && stopDownloadFlag == 0) {
			// On a mobile carrier network, the first download found at flag 0 blocks all downloads
			// and asks the user.
			stopDownloadFlag = 1;
			WarningManager.errors.Add (new WarningModel ("当前不是wifi网络，是否要继续下载！", StartDownload, DestoryDownload));
		}

		// Waits here for StartDownload or DestoryDownload to change the flag.
		while (stopDownloadFlag == 1) {
			yield return new WaitForSeconds (1f);
		}
		
		// Declined: the action never runs and no entry is added to wwwDic.
		if (stopDownloadFlag == 2) {
			yield break;
		}

		WWW www = new WWW (filepath);

		// Registered before yielding, so duplicate requests find the key and wait on the cache
		// file instead of downloading again.
		if (!wwwDic.ContainsKey (filepath)) {
			wwwDic.Add (filepath,www);
		}

		yield return www;

		//失败情况下提示
		if (!string.IsNullOrEmpty(www.error)) {
			// On failure the action is not called; removing the entry still lets the stage waits
			// in ReCreateWorld continue.
			if (ProgressTipLabel != null) {
				ProgressTipLabel.text = "资源下载出错！";
			}

            wwwDic.Remove (filepath);

		} else if (www.isDone) {
			string filename = filepath.Substring (filepath.LastIndexOf ('/') + 1);
			string path = Application.persistentDataPath + "/Model/"+SelfPlayerPrefs.GetInstance.GetString(no)+"/" + filename;

			// The bytes are written only when the target path stays inside the Model folder;
			// CreateFile keeps an existing file.
			if (IsPathInsideFolder (Application.persistentDataPath + "/Model/", path)) {
				CreateFile (path, www.bytes);
			}

			action.Invoke(www.bytes);
			
			// Removed after the action runs, so stage waits in ReCreateWorld cannot move on before
			// the result has been used.
			wwwDic.Remove (filepath);
		}
		www.Dispose ();
	}

	//凸包检测[根据墙角和墙体求出所有闭合多边形]
	private List<List<Vector2>> CheckRoomByWalls(JsonData data){
		
		// Feeds every corner and wall edge to PolygonBoundary and returns each closed polygon it
		// finds as a list of points in scene x and z.
		List<List<Vector2>> oriList = new List<List<Vector2>> ();
		PolygonBoundary pbSprite = new PolygonBoundary ();

		//添加墙角
		for(int i = 0;i < data ["corners"].Count;i++){

			float X = data ["corners"] [i] ["x"].ValueAsFloat () * 0.01f;
			float Y = data ["corners"] [i] ["y"].ValueAsFloat () * 0.01f;
			
			// Design y is negated so the points lie in the same x, z plane as the wall endpoints
			// from GetWallPoints.
			pbSprite.addPoint (new Vector2 (X, -Y));
		}

		for (int i = 0; i < data ["walls"].Count; i++) {

			List<Vector3> wallPoints = GetWallPoints (data, i);

			Vector2 p1 = new Vector2 (wallPoints [0].x, wallPoints [0].z);
			Vector2 p2 = new Vector2 (wallPoints [1].x, wallPoints [1].z);

			pbSprite.addEdge (p1, p2);
		}

		// The polygons are read back only after boundary(true) has run.
		pbSprite.boundary (true);
		int polygonCount = pbSprite.getPolygonLength ();

		Debug.Log ("一共找到" + polygonCount + "个多边形");

		for (int i = 0; i < polygonCount; i++) {
			List<Vector2> points = pbSprite.getPolygonAt (i);
			oriList.Add (points);
		}

		return oriList;
	}

	//根据多边形求出房间内侧的墙体顶点
	public static List<Vector2> GetInnerRoomVertexs(List<Vector2> oneCloseAreaPoints,List<GameObject> allWalls = null){
		
		// For each edge of a room polygon that matches a built wall, collects the two top-hexagon
		// corners on one of that wall's long sides, skipping duplicates. Without a wall list,
		// every child of "walls" is used.
		if (allWalls == null) {
			allWalls = new List<GameObject> ();

			GameObject walls = GameObject.Find ("walls");
			for (int i = 0; i < walls.transform.childCount; i++) {
				allWalls.Add (walls.transform.GetChild (i).gameObject);
			}
		}

		List<Vector2> vertexs = new List<Vector2> ();

		// copyClosePoints refers to the same list, so Reverse changes the caller's list as well.
		List<Vector2> copyClosePoints = oneCloseAreaPoints;
		copyClosePoints.Reverse ();
		int num = copyClosePoints.Count;
		for (int i = 0; i < num; i++) {
			Vector2 ori = copyClosePoints [i % num];
			Vector2 end = copyClosePoints [(i+1) % num];

			// Edges with no matching wall contribute nothing.
			GameObject findWall = IsTwoPointsLinked (ori, end, allWalls);

			if (findWall != null) {

				//获得墙体顶部的顶点
				List<Vector2> wallVertexs = new List<Vector2>();
				// Reads the hexagon CreateTopWallPart built; its vertex order decides which
				// indices form each side.
				Vector3[] wallArr = findWall.transform.Find ("topWall").GetComponent<MeshFilter> ().mesh.vertices;
				for (int j = 0; j < wallArr.Length; j++) {
					wallVertexs.Add (new Vector2 (wallArr [j].x, wallArr [j].z));
				}

				//判断是否需要反向选择需要的2顶点
				if (ori == CreateWorld.GetWallStartPos (findWall)) {
					// When the edge starts at the wall's start, hexagon points 2 and 3 are used:
					// the corner at (endX, endZ) and the corner at (endStopX, endStopZ).
					if (!vertexs.Contains (wallVertexs [2])) {
						vertexs.Add (wallVertexs [2]);
					}
					if(!vertexs.Contains(wallVertexs[3])) {
						vertexs.Add (wallVertexs [3]);
					}
				} else {
					// Otherwise points 5 and 0 are used, (startStopX, startStopZ) then (startX,
					// startZ), which are the corners of the other long side.
					if (!vertexs.Contains (wallVertexs [wallVertexs.Count - 1])) {
						vertexs.Add (wallVertexs [wallVertexs.Count - 1]);
					}
					if(!vertexs.Contains(wallVertexs[0])) {
						vertexs.Add (wallVertexs [0]);
					}
				}
			}
		}

		return vertexs;
	}

	//判断2点是否组成一面墙,返回该墙体
	public static GameObject IsTwoPointsLinked(Vector2 a,Vector2 b,List<GameObject> hasFindWalls = null){

		// Compares both end markers of each wall in either direction and returns the first match,
		// or null. Vector2 == in Unity is approximate, so tiny float drift still matches.
		if (hasFindWalls == null) {
			hasFindWalls = new List<GameObject> ();
			GameObject walls = GameObject.Find ("walls");

			for (int i = 0; i < walls.transform.childCount; i++) {
				hasFindWalls.Add (walls.transform.GetChild (i).gameObject);
			}
		}

		// Every wall is scanned on each call; GetInnerRoomVertexs passes its own list so the
		// children are gathered once.
		for (int i = 0; i < hasFindWalls.Count; i++) {
			GameObject wall = hasFindWalls [i];

			Vector2 s = CreateWorld.GetWallStartPos (wall);
			Vector2 e = CreateWorld.GetWallEndPos (wall);

			if ((s == a && e == b) || (e == a && s == b)) {
				return wall;
			}
		}

		return null;
	}

	//获取墙体起点
	public static Vector2 GetWallStartPos(GameObject wall){
		// Reads the x and z of the last child whose name starts with "startConner", as created in
		// CreateWall.
		GameObject startPos = null;
		for (int i = 0; i < wall.transform.childCount; i++) {
			if (wall.transform.GetChild (i).name.StartsWith ("startConner")) {
				startPos = wall.transform.GetChild (i).gameObject;
			}
		}

		if (startPos != null) {
			return new Vector2 (startPos.transform.position.x, startPos.transform.position.z);
		}

		// A wall without the marker returns (MaxValue, MaxValue), which matches no real point.
		return new Vector2 (float.MaxValue, float.MaxValue);
	}

	//获取墙体终点
	public static Vector2 GetWallEndPos(GameObject wall){
		// Same as GetWallStartPos for the "endConner" marker, with the same sentinel when it is
		// missing.
		GameObject endPos = null;
		for (int i = 0; i < wall.transform.childCount; i++) {
			if (wall.transform.GetChild (i).name.StartsWith ("endConner")) {
				endPos = wall.transform.GetChild (i).gameObject;
			}
		}

		if (endPos != null) {
			return new Vector2 (endPos.transform.position.x, endPos.transform.position.z);
		}
		return new Vector2 (float.MaxValue, float.MaxValue);
	}

	//获取矩形墙面的三角形索引
	private bool GetMeshTriangles(Vector3[] contour,ref List<int> result){
			
		//计算方法
		int pointQuantity = contour.Length;
		// Zigzag strip over a convex outline: index climbs from the front while N falls from the
		// back. A quad 0-1-2-3 gives triangles (0, 1, 3) and (1, 2, 3).
		int triangleQuantity = pointQuantity - 2;	
		//创建数组保存三角形每个顶点的索引
		int[] triangles = new int[triangleQuantity*3];			
		int index = 0;		//三角形顶点的索引
		int N = contour.Length - 1;	
		// Odd steps take a new vertex from the front, even steps take one from the back.
		for (int i = 1; i <= triangleQuantity; i++)
		{
			//三角形索引
			if (i % 2 == 1)
			{
				//差值N作为当前三角形最后一个顶点的索引
				triangles[3 * i - 3] = index++;
				triangles[3 * i - 2] = index;
				triangles[3 * i - 1] = N;
			}
			else
			{
				triangles[3 * i - 1] = N--;
				triangles[3 * i - 2] = N;
				triangles[3 * i - 3] = index;
			}
		}
		
		for (int i = 0; i < triangles.Length; i++) {
			result.Add (triangles [i]);
		}

		// Reports success for any input; fewer than three points give an empty list.
		return true;
	}
			
	//计算多边形面积(带符号)
	private static float Area(Vector2[] contour)
	{
		//--------计算面积---------
		int n = contour.Length;
		
		// Shoelace formula: positive for counter-clockwise points in x-right, y-up terms. The
		// square (0,0), (1,0), (1,1), (0,1) gives +1.
		float A = 0;
		
		int p = n - 1;
		int q = 0;
		while (q < n)
		{
			// Pairs each vertex with the previous one, starting from the last vertex, so the
			// closing edge is included.
			A += (contour [p].x * contour [q].y) - (contour [q].x * contour [p].y);
			p = q;
			q = q + 1;
		}
		return A * 0.5f;
	}
	
	//凹点是否在三角形内（Ax，Ay）（Bx，By）（Cx，Cy）（Px，Py）
	private static bool InsideTriangle(float Ax, float Ay,
		float Bx, float By,
		float Cx, float Cy,
		float Px, float Py)
	{
		// Tests P against each edge of the triangle A, B, C with a 2D cross product. All must be
		// non-negative, so a point on an edge counts as inside, and the triangle must run
		// counter-clockwise.
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		float cCROSSap, bCROSScp, aCROSSbp;
		
		ax = Cx - Bx; ay = Cy - By;
		bx = Ax - Cx; by = Ay - Cy;
		cx = Bx - Ax; cy = By - Ay;
		apx = Px - Ax; apy = Py - Ay;
		bpx = Px - Bx; bpy = Py - By;
		cpx = Px - Cx; cpy = Py - Cy;
		
		aCROSSbp = ax * bpy - ay * bpx;
		cCROSSap = cx * apy - cy * apx;
		bCROSScp = bx * cpy - by * cpx;

		// The three cross products measure P against edges B→C, C→A and A→B.
		return (aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f);
	}
	
	//是否为耳朵三角形
	private static bool Snip(Vector2[] contour,int u, int v, int w, int n, ref int[] V)
	{
		// An ear is accepted when its corner is convex, with a cross product above 1e-10, and no
		// other remaining vertex lies inside or on it. Flat or reflex corners are rejected.
		int p;
		
		float Ax = contour[V[u]].x;
		float Ay = contour[V[u]].y;
		
		float Bx = contour[V[v]].x;
		float By = contour[V[v]].y;
		
		float Cx = contour[V[w]].x;
		float Cy = contour[V[w]].y;

		if (0.0000000001f > ((Bx - Ax) * (Cy - Ay) - (By - Ay) * (Cx - Ax)))
		{
			return false;
		}
		
		// Every remaining vertex is checked, so the cost is linear per candidate ear.
		for (p = 0; p < n; p++)
		{
			if (p == u || p == v || p == w)
			{
				continue;
			}
			
			float Px = contour[V[p]].x;
			float Py = contour[V[p]].y;
			
			if (InsideTriangle(Ax, Ay, Bx, By, Cx, Cy, Px, Py))
			{
				return false;
			}
		}
		
		return true;
	}
	
	//多边形三角剖分,输出三角形索引
	private static bool TrianglesProcess(Vector2[] contour, ref List<int> result)
	{
		 
		//计算方法
		int pointQuantity = contour.Length;
		// Ear-clipping triangulation. It returns indices into contour, three per triangle, and
		// false when fewer than three points are given or when no ear is found.
		if (pointQuantity < 3)
		{
			return false;
		}

		//创建数组保存三角形每个顶点的索引
		int[] V = new int[pointQuantity];
		
		/* we want a counter-clockwise polygon in V */
		if (0.0f < Area(contour))
		{
			// V lists the vertex indices in counter-clockwise order, reversed when the signed area
			// is not positive, so Snip's convexity test works for either input winding.
			for (int v = 0; v < pointQuantity; v++)
			{
				V[v] = v;
			}
		}
		else
		{
			for (int v = 0; v < pointQuantity; v++)
			{
				V[v] = (pointQuantity - 1) - v;
			}
		}
		
		int n = pointQuantity;
		// The retry budget: 2n failed attempts without clipping an ear end the loop with false,
		// leaving the triangles found so far in result.
		int count = 2 * n;
		//切割耳朵三角形
		for (int v = 0, m = n - 1; n > 2; )
		{
			if (0 >= (count--))
			{
				return false;
			}

			// u, m and w are three consecutive positions in V, wrapping at n, and advance by one
			// each pass.
			int u = m;
			if (n <= u)
			{
				u = 0;
			}
			m = u + 1;
			if (n <= m)
			{
				m = 0;
			}
			int w = m + 1;
			if (n <= w)
			{
				w = 0;
			}
			
			if (Snip(contour, u, m, w, n, ref V))
			{
				int a, b, c, s, t;
				
				a = V[u];
				b = V[m];
				c = V[w];

				// Emitted as c, b, a, which is clockwise when seen from +y with x and z as the 2D
				// axes, the winding Unity renders as front-facing from above; CreateCeiling swaps
				// it back so the face shows from below.
				result.Add(c);
				result.Add(b);
				result.Add(a);
				
				v++;
				
				// Removes the ear's middle vertex from V by shifting the tail down one place.
				s = m;
				for (t = m + 1; t < n; t++)
				{
					V[s] = V[t]; 
					s++;
				}
				n--;
				// Each clipped ear refills the retry budget for the smaller polygon.
				count = 2 * n;
			}
		}

		return true;
	}

	//是否在多边形内部
	public static bool IsPointInPolygon(Vector2[] a,Vector2 p) {
		
		// Triangulates the polygon and tests the point against each triangle; points on an edge
		// count as inside. A failed triangulation tests only the triangles it produced.
		List<int> result = new List<int>();

		//取点索引
		TrianglesProcess (a, ref result);
		
		for (int i = 0; i < result.Count / 3; i++) {
			
			//计算三角形顶点3个索引对应数组中的坐标
			Vector2 vertex1 = new Vector2(a[result[i * 3]].x, a[result[i * 3]].y);
			Vector2 vertex2 = new Vector2(a[result[i * 3 + 1]].x, a[result[i * 3 + 1]].y);
			Vector2 vertex3 = new Vector2(a[result[i * 3 + 2]].x, a[result[i * 3 + 2]].y);
			
			if (IsPointWithinTriangle (vertex1, vertex2, vertex3, p)) {
				return true;
			}
		}

		return false;
	}
	
	//两点之间的向量
	private static void GetVectorDiff(ref Vector2 aimV,Vector2 a,Vector2 b){
		// aimV receives b minus a.
		aimV.x = b.x - a.x;
		aimV.y = b.y - a.y;
	}
	
	//是否在三角形内部
	private static bool IsPointWithinTriangle(Vector2 vertex1, Vector2 vertex2, Vector2 vertex3, Vector2 point)
	{
		// Barycentric test with vertex1 as origin. Triangle (0,0), (1,0), (0,1) and point (0.25,
		// 0.25) give u = 0.25 and v = 0.25, sum 0.5, so the point is inside.
		Vector2 v0 = new Vector2 ();
		GetVectorDiff (ref v0, vertex1, vertex3);
		Vector2 v1 = new Vector2 ();
		GetVectorDiff (ref v1, vertex1, vertex2);
		Vector2 v2 = new Vector2 ();
		GetVectorDiff (ref v2, vertex1, point);
		
		float dot00 = Vector2.Dot (v0, v0);
		float dot01 = Vector2.Dot (v0, v1);
		float dot02 = Vector2.Dot (v0, v2);
		float dot11 = Vector2.Dot (v1, v1);
		float dot12 = Vector2.Dot (v1, v2);
		
		// A degenerate triangle makes this denominator zero.
		float inverDeno = 1 / (dot00 * dot11 - dot01 * dot01);
		
		float u = (dot11 * dot02 - dot01 * dot12) * inverDeno;
		if (u < 0 || u > 1)
		{
			return false; 
		}
		
		float v = (dot00 * dot12 - dot01 * dot02) * inverDeno;
		if (v < 0 || v > 1)
		{
			return false; 
		}
		
		// u and v already lie in 0..1 here; their sum decides the third edge.
		return u + v <= 1; 
	}

	//A中包含了B中的所有点 完整性
	public static bool IsPolygonBAllInPolygonA(List<Vector2> a,List<Vector2> b){
		// Tests only b's vertices against a. An empty b returns true.
		Vector2[] aT = a.ToArray ();
		
		for (int i = 0; i < b.Count; i++) {
			Vector2 p = b [i];
			if (!IsPointInPolygon (aT, p)) {
				return false;
			}
		}
		
		return true;
	}

	private static float Determinant(float v1, float v2, float v3, float v4)  // 行列式
	{
		// 2 × 2 determinant of rows (v1, v2) and (v3, v4): v1·v4 − v2·v3.
		return (v1 * v4 - v2 * v3);
	}

	//线段是否相交
	public static bool IsSegmentIntersectAnotherSegment(Vector2 a,Vector2 b,Vector2 c,Vector2 d)  // 两个都是线段
	{
        // Solves a + λ(b − a) = c + μ(d − c) by Cramer's rule; intersection needs λ and μ both in
        // 0..1, endpoints included. For a(0,0), b(2,0), c(1,-1), d(1,1): delta = -4, λ = 0.5 and μ
        // = 0.5, meeting at (1, 0).
        float delta = Determinant(b.x - a.x, c.x - d.x, b.y - a.y, c.y - d.y);
        // Parallel or collinear segments report no intersection, even when they overlap.
        if (delta <= (1e-6) && delta >= -(1e-6))  // delta=0，表示两线段重合或平行
        {
            return false;
        }
		// λ is the fraction along a→b at the crossing point.
		double namenda = Determinant(c.x - a.x, c.x - d.x, c.y - a.y, c.y - d.y) / delta;
		if (namenda > 1 || namenda < 0)
		{
			return false;
		}
		// μ is the fraction along c→d.
		double miu = Determinant(b.x - a.x, c.x - a.x, b.y - a.y, c.y - a.y) / delta;
		if (miu > 1 || miu < 0)
		{
			return false;
		}
		//如果能执行到此步骤，说明两线段有交点
		return true;
	}
}
