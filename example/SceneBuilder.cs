/*
 * Builds the whole scene in code before the first frame runs. Build creates the scene objects
 * under the names and nesting that the scripts look them up by, and it attaches the project's
 * components and fills their fields. It keeps the camera rig, the canvas, the FPS controller
 * object and the world builder inactive until every reference is in place, then switches them on.
 * Small helpers do the work: Obj creates objects, UI creates RectTransform elements, and the
 * Table, cell and window helpers assemble composite pieces from those two. SetField reaches fields
 * that plain assignment cannot.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;

/// <summary>
/// Unity's part of the start: the scene objects that the scripts look up by name or take in
/// inspector fields, with the project's components attached and their fields set.
/// </summary>
public static class SceneBuilder
{
	public static Material NewMaterial(string name)
	{
		// Every material the world builder receives comes from here. Each one uses the same shader
		// and differs only in its name.
		Material m = new Material(Shader.Find("Shader Forge/GameShader"));
		m.name = name;
		return m;
	}

	static GameObject Obj(string name, Transform parent, params Type[] components)
	{
		// The GameObject constructor attaches all the listed component types at once.
		GameObject go = new GameObject(name, components);
		// Passing false keeps the new object's local position, rotation and scale as they are. A
		// child therefore sits at its parent's origin instead of keeping a world position.
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject UI(string name, Transform parent, float width, float height, params Type[] components)
	{
		// The RectTransform is attached when the object is created, so every later UI component is
		// added to a proper UI element.
		GameObject go = Obj(name, parent, typeof(RectTransform));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	static GameObject ButtonWithText(string name, Transform parent)
	{
		// Each button is 80×40 and gets a "Text" child and a 40×40 "Image" child. Code that finds
		// a button's label or icon by those child names depends on this layout.
		GameObject btn = UI(name, parent, 80, 40, typeof(Image), typeof(Button));
		UI("Text", btn.transform, 80, 40, typeof(Text));
		UI("Image", btn.transform, 40, 40, typeof(Image));
		return btn;
	}

	static void SetField(object target, string field, object value)
	{
		// Both public and non-public instance fields are searched, so fields that plain assignment
		// cannot reach can still be set. If the name does not match any field, GetField returns
		// null and the SetValue call throws.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	static UITableView Table(string name, Transform parent, GameObject cell)
	{
		GameObject table = UI(name, parent, 400, 600, typeof(Image), typeof(UITableView));
		// The template cell becomes a hidden child of its table. It stays inactive and is only
		// copied, never shown itself.
		cell.transform.SetParent(table.transform, false);
		cell.SetActive(false);
		UITableView view = table.GetComponent<UITableView>();
		view.cellTemplate = cell;
		return view;
	}

	static GameObject ButtonCell(bool selectable)
	{
		GameObject cell = UI("cell", null, 400, 60);
		ButtonWithText("Button", cell.transform);
		// Only the category lists pass true. Their cells get "Selected" and "NoSelected" overlays
		// next to the button.
		if (selectable) {
			UI("Selected", cell.transform, 400, 60, typeof(Image));
			UI("NoSelected", cell.transform, 400, 60, typeof(Image));
		}
		return cell;
	}

	static GameObject ItemCell()
	{
		GameObject cell = UI("cell", null, 400, 100, typeof(ItemListCell));
		// Four slots named Item0 to Item3, each with a "Text" and an "Image" child.
		// ItemListCell.RefreshItems finds its slots by exactly these names.
		for (int i = 0; i < 4; i++) {
			GameObject item = UI("Item" + i, cell.transform, 100, 100, typeof(Image));
			UI("Text", item.transform, 100, 20, typeof(Text));
			UI("Image", item.transform, 80, 80, typeof(Image));
		}
		return cell;
	}

	static GameObject Window(string name, Transform canvas, params Type[] components)
	{
		// Windows start inactive at 1136×640. PopupManager counts only active children whose names
		// end in "Window", so at startup it sees no popup as open.
		GameObject w = UI(name, canvas, 1136, 640, typeof(Image));
		w.SetActive(false);
		foreach (Type t in components)
			w.AddComponent(t);
		return w;
	}

	static GameObject Handle(string name, Transform parent)
	{
		GameObject h = Obj(name, parent, typeof(SpriteRenderer), typeof(BoxCollider));
		// Handles go on the "2DFurniture" layer and get a 0.3×0.3×0.2 collider.
		h.layer = LayerMask.NameToLayer("2DFurniture");
		h.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.2f);
		return h;
	}

	static GameObject Ground(string name, string layer)
	{
		GameObject g = Obj(name, null, typeof(BoxCollider));
		g.layer = LayerMask.NameToLayer(layer);
		// A 10000×0.01×10000 collider acts as an almost flat plane on its own layer, wide enough
		// to lie under any house.
		g.GetComponent<BoxCollider>().size = new Vector3(10000, 0.01f, 10000);
		return g;
	}

	/// <summary>Builds the scene inactive, sets the inspector fields, then switches it on.</summary>
	public static void Build()
	{
		// Cameras and the first-person controller.
		GameObject cc = Obj("CameraController", null);
		// The camera rig is built inactive. Under Unity's rules, CameraController.Awake then waits
		// until activation, and at that point the 2DEditCamera, MapCamera and FPSController
		// siblings it looks up already exist.
		cc.SetActive(false);
		GameObject mainCamera = Obj("Main Camera", cc.transform, typeof(Camera));
		mainCamera.tag = "MainCamera";
		mainCamera.GetComponent<Camera>().fieldOfView = 60;
		GameObject fps = Obj("FPSController", cc.transform, typeof(Camera), typeof(FirstPersonController));
		// CameraController.CheckClickGroundForce looks this object up under the rig's parent and
		// moves it.
		fps.SetActive(false);
		GameObject editCamera = Obj("2DEditCamera", cc.transform, typeof(Camera));
		editCamera.GetComponent<Camera>().orthographic = true;
		// Depth 1 makes this camera render after cameras left at a lower depth, so its view draws
		// over theirs.
		editCamera.GetComponent<Camera>().depth = 1;
		editCamera.SetActive(false);
		GameObject mapCamera = Obj("MapCamera", cc.transform, typeof(Camera));
		mapCamera.GetComponent<Camera>().orthographic = true;
		// The viewport starts 3% from the left and 70% from the bottom and is a quarter of the
		// screen in each direction, so it reaches up to 95% of the screen height.
		mapCamera.GetComponent<Camera>().rect = new Rect(0.03f, 0.7f, 0.25f, 0.25f);
		// A rotation of 90 degrees about x points the camera straight down.
		mapCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
		mapCamera.SetActive(false);

		GameObject person = Obj("SmallPerson", null, typeof(BoxCollider), typeof(DragSmallPerson));
		person.layer = LayerMask.NameToLayer("DragSmallPerson");
		// The small person is parked 10000 units below the scene until it is placed.
		person.transform.position = new Vector3(0, -10000, 0);
		GameObject personSprite = Obj("sprite", person.transform, typeof(SpriteRenderer), typeof(BillBoardScript));
		personSprite.GetComponent<BillBoardScript>().enabled = false;
		// CameraController is added to the camera that is tagged MainCamera and set to a 60° field
		// of view. Its overlook distance is derived from that field of view.
		CameraController cameraController = mainCamera.AddComponent<CameraController>();
		cameraController.m_smallPerson = person;
		person.GetComponent<DragSmallPerson>().targetCamera = mapCamera.GetComponent<Camera>();

		Ground("2DBigGround", "2DBigGround");
		Ground("BigGround", "BigGround");
		// The ground around the house, under the floors.
		Ground("Ground", "Ground").transform.position = new Vector3(0, -1, 0);
		Obj("Empty3D", null);

		// The 2D editing decorations that Furniture moves onto the chosen piece.
		GameObject rotation = Handle("2DFurnitureRotationSprite", null);
		// Like the small person, the handle is parked 10000 units below the scene.
		rotation.transform.position = new Vector3(0, -10000, 0);
		GameObject board = Obj("2DFurnitureBoardSprite", null, typeof(LineRenderer));
		board.transform.position = new Vector3(0, -10000, 0);
		board.GetComponent<LineRenderer>().positionCount = 5;
		// Eight resize handles become children of the board, so they move with it.
		foreach (string h in new string[] { "right", "left", "top", "bottom", "top-right", "top-left", "bottom-left", "bottom-right" })
			Handle(h, board.transform);
		// A 1×1 canvas on the board carries "width" and "height" texts for the piece's
		// measurements.
		GameObject labels = UI("labels", board.transform, 1, 1, typeof(Canvas));
		UI("width", labels.transform, 1, 0.3f).AddComponent<Text>();
		UI("height", labels.transform, 1, 0.3f).AddComponent<Text>();
		GameObject distance = Obj("2DFurnitureDistanceSprite", null);
		distance.transform.position = new Vector3(0, -10000, 0);
		// Each of the four rulers is its own small canvas with an image and a "value" text.
		foreach (string line in new string[] { "Canvas-rightLine", "Canvas-leftLine", "Canvas-topLine", "Canvas-bottomLine" }) {
			GameObject ruler = UI(line, distance.transform, 1, 0.05f, typeof(Canvas), typeof(Image));
			UI("value", ruler.transform, 1, 0.3f, typeof(Text));
		}

		// The UI: UILogic's panels and buttons, the popup windows and the loading cover.
		GameObject canvas = UI("Canvas", null, Screen.width, Screen.height, typeof(Canvas));
		canvas.SetActive(false);
		// Placing the canvas at half the screen width and height puts its center in the middle of
		// the screen.
		canvas.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Obj("UICamera", canvas.transform, typeof(Camera)).GetComponent<Camera>().enabled = false;
		// Six empty panels. The buttons below are placed in three of them.
		foreach (string panel in new string[] { "tl", "tm", "tr", "bl", "bm", "br" })
			UI(panel, canvas.transform, 300, 100, typeof(Image));
		Transform tr = canvas.transform.Find("tr");
		ButtonWithText("Btn_Back", tr);
		ButtonWithText("Btn_2Dor3D", tr);
		// This mode button gets an extra "arrow" image in addition to the usual Text and Image
		// children.
		UI("arrow", ButtonWithText("Btn_Mode_New", tr).transform, 20, 20, typeof(Image));
		GameObject modes = UI("ToggleGroup", UI("Node_Mode_New", tr, 250, 80, typeof(Image)).transform, 250, 80);
		UI("Toggle1", modes.transform, 100, 80, typeof(Image), typeof(Toggle));
		UI("Toggle2", modes.transform, 100, 80, typeof(Image), typeof(Toggle));
		UI("Node_Chain", tr, 100, 80, typeof(Image));
		ButtonWithText("Btn_Render", tr);
		ButtonWithText("Btn_Furniture", tr);
		GameObject menu = UI("Image", canvas.transform.Find("tm"), 400, 80, typeof(Image));
		GameObject save = UI("SaveDesign", canvas.transform.Find("tl"), 240, 80, typeof(Image));
		// The loop puts btn1 to btn5 into the menu and btn1 to btn3 into SaveDesign. For example,
		// i = 4 adds a button only to the menu.
		for (int i = 1; i <= 5; i++) {
			ButtonWithText("btn" + i, menu.transform);
			if (i <= 3)
				ButtonWithText("btn" + i, save.transform);
		}
		GameObject mapBtn = ButtonWithText("Btn_Map", canvas.transform);
		GameObject mapBg = UI("MapBg", canvas.transform, 1136, 640, typeof(Image));
		mapBg.SetActive(false);
		GameObject joyStick = UI("JoyStick", canvas.transform, 200, 200, typeof(Image));
		GameObject rooms = UI("RoomList", canvas.transform, 200, 400);
		// The room list's table uses plain button cells, without selection overlays.
		UITableView roomTable = Table("TableView", rooms.transform, ButtonCell(false));
		GameObject uiCover = UI("RenderCover", canvas.transform, 1136, 640, typeof(Image));
		uiCover.SetActive(false);

		// The inspector fields of UILogic are filled while the canvas is still inactive.
		UILogic ui = canvas.AddComponent<UILogic>();
		ui.mapCamera = mapCamera.GetComponent<Camera>();
		ui.mapCameraBg = mapBg;
		ui.mapCameraBtn = mapBtn;
		ui.tableView_selectRoom = roomTable;
		ui.loadingCover = uiCover;

		GameObject list = Window("ItemListWindow", canvas.transform);
		ItemListWindow listWindow = list.AddComponent<ItemListWindow>();
		listWindow.btn_close = ButtonWithText("btn_close", list.transform).GetComponent<Button>();
		listWindow.btn_hideCategory = ButtonWithText("btn_hideCategory", list.transform).GetComponent<Button>();
		listWindow.btn_search = ButtonWithText("btn_search", list.transform).GetComponent<Button>();
		listWindow.input_search = UI("input_search", list.transform, 300, 40, typeof(InputField)).GetComponent<InputField>();
		// The three category tables use selectable cells.
		listWindow.tableView_category1 = Table("category1", list.transform, ButtonCell(true));
		listWindow.tableView_category2 = Table("category2", list.transform, ButtonCell(true));
		listWindow.tableView_category3 = Table("category3", list.transform, ButtonCell(true));
		// The second and third category tables start one window width, 1136, to the right of the
		// first.
		listWindow.tableView_category2.GetComponent<RectTransform>().anchoredPosition = new Vector2(1136, 0);
		listWindow.tableView_category3.GetComponent<RectTransform>().anchoredPosition = new Vector2(1136, 0);
		listWindow.tableView_item = Table("items", list.transform, ItemCell());
		// Besides being a table, the item table also gets a ScrollRect.
		listWindow.tableView_item.gameObject.AddComponent<ScrollRect>();
		// The empty-list background is created hidden inside the item table.
		UI("bg_emptyUI", listWindow.tableView_item.transform, 400, 600, typeof(Image)).SetActive(false);

		GameObject detail = Window("ItemDetailWindow", canvas.transform);
		ItemDetailWindow detailWindow = detail.AddComponent<ItemDetailWindow>();
		detailWindow.btn_close = ButtonWithText("btn_close", detail.transform).GetComponent<Button>();
		detailWindow.btn_cover = ButtonWithText("btn_cover", detail.transform).GetComponent<Button>();
		detailWindow.btn_apply = ButtonWithText("btn_apply", detail.transform).GetComponent<Button>();
		detailWindow.img = UI("img", detail.transform, 300, 300, typeof(Image)).GetComponent<Image>();
		detailWindow.text_name = UI("text_name", detail.transform, 300, 40, typeof(Text)).GetComponent<Text>();
		detailWindow.text_productName = UI("text_productName", detail.transform, 300, 40, typeof(Text)).GetComponent<Text>();
		detailWindow.text_size = UI("text_size", detail.transform, 300, 40, typeof(Text)).GetComponent<Text>();

		GameObject warning = Window("WarningWindow", canvas.transform, typeof(WarningWindow));
		WarningWindow warningWindow = warning.GetComponent<WarningWindow>();
		// WarningWindow's fields are set by reflection rather than by plain assignment like the
		// other windows' fields.
		SetField(warningWindow, "text", UI("text", warning.transform, 400, 100, typeof(Text)).GetComponent<Text>());
		SetField(warningWindow, "btn_ok", ButtonWithText("btn_ok", warning.transform).GetComponent<Button>());
		SetField(warningWindow, "btn_cancel", ButtonWithText("btn_cancel", warning.transform).GetComponent<Button>());
		SetField(warningWindow, "bg_tip", UI("bg_tip", warning.transform, 400, 100, typeof(Image)).GetComponent<Image>());
		Window("LoadingTipsWindow", canvas.transform);
		Window("RenderWindow", canvas.transform);
		// The WarningManager object is active from the start and holds a reference to the inactive
		// warning window.
		Obj("WarningManager", null, typeof(WarningManager)).GetComponent<WarningManager>().window = warningWindow;

		GameObject fpsCameraController = Obj("FPSCameraController", null);
		fpsCameraController.SetActive(false);
		FPSCameraController fpsControl = fpsCameraController.AddComponent<FPSCameraController>();
		fpsControl.mapCamera = mapCamera.GetComponent<Camera>();
		fpsControl.FPSController = fps;
		fpsControl.mapCameraBtn = mapBtn.GetComponent<Button>();
		fpsControl.joyStick = joyStick;
		// Activating the object later still leaves this component disabled, so its Update does not
		// run until something enables it.
		fpsControl.enabled = false;

		// The world builder with its loading cover, progress bar and materials.
		GameObject cover = UI("LoadingCover", canvas.transform, 1136, 640, typeof(Image));
		GameObject world = Obj("CreateWorld", null);
		world.SetActive(false);
		CreateWorld createWorld = world.AddComponent<CreateWorld>();
		createWorld.loadingCover = cover;
		createWorld.floorMaterial = NewMaterial("floor");
		createWorld.ceilingMaterial = NewMaterial("ceiling");
		createWorld.inWallMaterial = NewMaterial("inWall");
		createWorld.inWallMaterial_OneFace = NewMaterial("inWall_OneFace");
		createWorld.outWallMaterial = NewMaterial("outWall");
		createWorld.outWallMaterial_OneFace = NewMaterial("outWall_OneFace");
		createWorld.initProgressLabel = UI("ProgressLabel", cover.transform, 100, 40, typeof(Text)).GetComponent<Text>();
		createWorld.initProgressImage = UI("ProgressImage", cover.transform, 400, 20, typeof(Image)).GetComponent<Image>();
		// Program.Run prints this label's text every time it changes.
		createWorld.ProgressTipLabel = UI("ProgressTip", cover.transform, 300, 40, typeof(Text)).GetComponent<Text>();
		createWorld.downloadProgressSlider = UI("Slider", cover.transform, 400, 20, typeof(Slider)).GetComponent<Slider>();

		// The Lua start.
		GameObject luaButton = UI("Button", canvas.transform, 100, 40, typeof(ResUpdate));
		Obj("Demo", null, typeof(Demo));
		// GameObject.Find only returns active objects. It succeeds here because the Demo object
		// was created active at the root.
		luaButton.GetComponent<ResUpdate>().demo = GameObject.Find("Demo").GetComponent<Demo>();

		// The order of activation matters. The rig goes first, so CameraController registers its
		// observers first. The world builder goes last, after the cameras, the UI and the FPS
		// controller object are all active.
		cc.SetActive(true);
		canvas.SetActive(true);
		fpsCameraController.SetActive(true);
		world.SetActive(true);
	}
}
