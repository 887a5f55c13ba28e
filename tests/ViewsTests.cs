/*
 * Exercises the sample design's view modes end to end: the 2D plan, the 3D overlook, walking with
 * the FPSController, the room list, the small and big map, and the render button. Start3D loads
 * the sample and switches to 3D, caching the Canvas, the CameraController and its FPSController in
 * fields that each test fills for itself. Touch and Tap feed synthetic touches through
 * Input.SetTouches and then step frames so the scene reacts. Near gives a tolerant position check,
 * and Lights gives the set of ceiling light intensities.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewsTests
{
	/// <summary>
	/// Set by Start3D or by the test itself before use; xUnit makes a new instance for each test.
	/// </summary>
	Transform canvas, cc, walker;

	void Start3D()
	{
		Scene.LoadSample();
		canvas = Scene.Find("Canvas").transform;
		cc = Scene.Find("CameraController").transform;
		walker = cc.Find("FPSController");
		Engine.Click(canvas.Find("tr/Btn_2Dor3D").gameObject);
		Scene.Step(1);
	}

	void Click(string path)
	{
		Engine.Click(canvas.Find(path).gameObject);
		Scene.Step(1);
	}

	static void Touch(TouchPhase phase, params Vector2[] at)
	{
		// Finger IDs follow the argument order, and every touch carries an upward delta of 100
		// pixels.
		Input.SetTouches(at.Select((p, i) => new Touch { fingerId = i, position = p, deltaPosition = new Vector2(0, 100), phase = phase }).ToArray());
	}

	static void Tap(Camera camera, Vector3 world)
	{
		// The world point is projected through the given camera, so the tap lands where that
		// camera shows it.
		Touch(TouchPhase.Began, camera.WorldToScreenPoint(world));
		Scene.Step(0.1f);
		Touch(TouchPhase.Ended, camera.WorldToScreenPoint(world));
		Scene.Step(1);
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		// Within 5 cm; on failure both vectors are reported.
		Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual);
	}

	static float[] Lights()
	{
		// Distinct reduces the ceiling lights to their intensities, so a single value means they
		// all agree.
		return Scene.Find("ceilings").GetComponentsInChildren<Light>().Select(l => l.intensity).Distinct().ToArray();
	}

	[Fact]
	public void ViewsSwitchBetweenPlanAnd3DAndWalkIntoRooms()
	{
		Scene.LoadSample();
		canvas = Scene.Find("Canvas").transform;
		cc = Scene.Find("CameraController").transform;
		GameObject mode = canvas.Find("tr/Btn_2Dor3D").gameObject;
		Text text = mode.GetComponentInChildren<Text>();
		// The button names the mode it switches to: 3D in the plan, 2D in 3D. Along with it the
		// ceiling lights go from 0 to 1.
		Assert.Equal("3D", text.text);
		Assert.Equal(new[] { 0f }, Lights());
		Engine.Click(mode);
		Scene.Step(1);
		Assert.Equal("2D", text.text);
		Assert.Equal("icon_2dEdit", mode.transform.Find("Image").GetComponent<Image>().sprite.name);
		Assert.False(cc.Find("2DEditCamera").gameObject.activeSelf);
		Assert.True(canvas.Find("tr/Btn_Render").gameObject.activeSelf);
		Assert.False(canvas.Find("tr/Btn_Furniture").gameObject.activeSelf);
		Assert.Equal(new[] { 1f }, Lights());
		// The mode panel starts shown: opened, closed, then opened and closed again before it has slid in.
		RectTransform modes = canvas.Find("tr/Node_Mode_New").GetComponent<RectTransform>();
		// Close, open, then an open cut short after 0.2 s and a close; the panel must still end at
		// x 250.
		Click("tr/Btn_Mode_New");
		Click("tr/Btn_Mode_New");
		Engine.Click(canvas.Find("tr/Btn_Mode_New").gameObject);
		Scene.Step(0.2f);
		Click("tr/Btn_Mode_New");
		Assert.Equal(250, modes.anchoredPosition.x);

		Click("tr/Node_Mode_New/ToggleGroup/Toggle2");
		Transform walker = cc.Find("FPSController");
		Assert.True(walker.gameObject.activeSelf);
		Assert.False(cc.Find("Main Camera").gameObject.activeSelf);
		Assert.True(cc.Find("MapCamera").gameObject.activeSelf);
		Assert.True(canvas.Find("MapBg").gameObject.activeSelf);
		Assert.True(Scene.Find("FPSCameraController").GetComponent<FPSCameraController>().enabled);
		// Walking starts in room r1, with the walker between x 0 and 4.
		Assert.Equal("r1", UILogic.SelectedRoomID);
		Assert.InRange(walker.position.x, 0, 4);

		Click("tr/Node_Mode_New/ToggleGroup/Toggle1");
		Assert.True(cc.Find("Main Camera").gameObject.activeSelf);
		Assert.False(walker.gameObject.activeSelf);
		Assert.False(cc.Find("MapCamera").gameObject.activeSelf);
		// Back in overlook, the view centre is within 5 cm of (3.5, 0, -1.5).
		Near(new Vector3(3.5f, 0, -1.5f), Camera.main.GetComponent<CameraController>().GetNowViewCenter());

		Text[] rooms = canvas.Find("RoomList/TableView").GetComponentsInChildren<Text>();
		Assert.Equal(new[] { "客厅", "卧室" }, rooms.Select(t => t.text));
		// The clickable room row is the grandparent of its Text; choosing the second row moves the
		// walker into r2.
		Engine.Click(rooms[1].transform.parent.parent.gameObject);
		Scene.Step(1);
		Assert.Equal("r2", UILogic.SelectedRoomID);
		Assert.InRange(walker.position.x, 4, 7);
		rooms = canvas.Find("RoomList/TableView").GetComponentsInChildren<Text>();
		// The selected row is tinted (0, 192, 199) out of 255 and the others are black.
		Assert.Equal(new Color(0, 192f / 255f, 199f / 255f), rooms[1].color);
		Assert.Equal(new Color(0, 0, 0), rooms[0].color);

		Click("tr/Node_Mode_New/ToggleGroup/Toggle1");
		Engine.Click(mode);
		Scene.Step(1);
		Assert.Equal("3D", text.text);
		Assert.Equal("icon_3dMode", mode.transform.Find("Image").GetComponent<Image>().sprite.name);
		Assert.True(cc.Find("2DEditCamera").gameObject.activeSelf);
		Assert.True(canvas.Find("tr/Btn_Furniture").gameObject.activeSelf);
		Assert.Equal(new[] { 0f }, Lights());
		Scene.NoExceptions();
	}

	[Fact]
	public void ViewsOverlookHidesOneFaceWallsBeforeTheRoomsAndWalkingShowsAll()
	{
		Start3D();
		Click("tr/Node_Mode_New/ToggleGroup/Toggle1");
		Transform walls = Scene.Find("walls").transform;
		// Renderers of wall faces that carry either check, inactive ones included.
		MeshRenderer[] faces = walls.GetComponentsInChildren<MeshRenderer>(true).Where(r => r.GetComponent<WallColliderCheck>() || r.GetComponent<SideWallCheck>()).ToArray();
		// The overlook camera stands south of the house (scene -z): w4 and w5 face it.
		Assert.All(faces.Where(r => r.transform.parent.name == "wall-w4" || r.transform.parent.name == "wall-w5"), r => Assert.False(r.enabled));
		Assert.All(faces.Where(r => r.transform.parent.name == "wall-w1" || r.transform.parent.name == "wall-w7"), r => Assert.True(r.enabled));

		// Seen from the north, w1 and its window are hidden; the window's plan symbol stays.
		Camera.main.transform.position = new Vector3(3.5f, 5, 6);
		Scene.Step(0.1f);
		Assert.False(walls.Find("wall-w1/forwardWall").GetComponent<MeshRenderer>().enabled);
		Assert.True(walls.Find("wall-w4/forwardWall").GetComponent<MeshRenderer>().enabled);
		// Single asserts that exactly one top-level child of doors lies north of z -0.5: the
		// window in w1.
		Transform window = Scene.Find("doors").GetComponentsInChildren<Transform>().Single(t => t.parent && t.parent.name == "doors" && t.position.z > -0.5f);
		Renderer[] parts = window.GetComponentsInChildren<Renderer>();
		// Parts on layer 0 hide with the wall; a part on another layer, the plan symbol, stays
		// enabled.
		Assert.All(parts.Where(r => r.gameObject.layer == 0), r => Assert.False(r.enabled));
		Assert.Contains(parts, r => r.gameObject.layer != 0 && r.enabled);

		Click("tr/Node_Mode_New/ToggleGroup/Toggle2");
		Assert.All(faces, r => Assert.True(r.enabled));
		// Walking shows every face and puts every wall on the same shader.
		Assert.All(walls.GetComponentsInChildren<WallColliderCheck>(), w => Assert.Equal("Shader Forge/GameShader", w.GetComponent<MeshRenderer>().material.shader.name));
		Assert.All(parts, r => Assert.True(r.enabled));
		Scene.NoExceptions();
	}

	[Fact]
	public void ViewsTouchesTurnAndWalkTheWalker()
	{
		Start3D();
		Click("tr/Node_Mode_New/ToggleGroup/Toggle2");
		Assert.True(canvas.Find("JoyStick").GetComponent<Image>().enabled);
		Vector3 start = walker.position;
		// Two fingers held for a second must move the walker without changing its height.
		Touch(TouchPhase.Moved, new Vector2(200, 200), new Vector2(260, 200));
		Scene.Step(1);
		Touch(TouchPhase.Ended, new Vector2(200, 200));
		Scene.Step(0.1f);
		Vector3 walked = walker.position;
		Assert.True((walked - start).magnitude > 0.001f);
		Assert.Equal(start.y, walked.y, 3);

		float yaw = walker.eulerAngles.y;
		Input.SetTouches(new Touch { position = new Vector2(200, 200), deltaPosition = new Vector2(100, 0), phase = TouchPhase.Moved });
		Scene.Step(0.3f);
		// Adding 540, taking mod 360 and subtracting 180 maps the yaw change into -180 to 180. For
		// example, yaw 10 to 350 gives 880 % 360 − 180 = -20, inside the expected -90 to -10.
		Assert.InRange((walker.eulerAngles.y - yaw + 540) % 360 - 180, -90, -10);

		// A release stops the walker; a drag on a button does nothing.
		Touch(TouchPhase.Ended, new Vector2(200, 200));
		Scene.Step(0.1f);
		yaw = walker.eulerAngles.y;
		// A drag from the screen centre, over a button, must leave both yaw and position
		// unchanged.
		Input.SetTouches(new Touch { position = new Vector2(Screen.width / 2, Screen.height / 2), deltaPosition = new Vector2(100, 0), phase = TouchPhase.Moved });
		Scene.Step(0.3f);
		Assert.Equal(yaw, walker.eulerAngles.y, 3);
		Assert.Equal(walked, walker.position);
		Scene.NoExceptions();
	}

	[Fact]
	public void ViewsBigMapMovesThePersonAndClosesOutsideTheRooms()
	{
		Start3D();
		Click("tr/Node_Mode_New/ToggleGroup/Toggle2");
		Camera map = cc.Find("MapCamera").GetComponent<Camera>();
		Click("Btn_Map");
		// Btn_Map enlarges the map camera to the whole screen and hides the joystick.
		Assert.Equal(new Rect(0, 0, 1, 1), map.rect);
		Assert.False(canvas.Find("JoyStick").GetComponent<Image>().enabled);

		Tap(map, new Vector3(6, 0, -2));
		// A tap inside r2 puts the walker there at height 1.31 and selects the room.
		Near(new Vector3(6, 1.31f, -2), walker.position);
		Assert.Equal("r2", UILogic.SelectedRoomID);

		Tap(map, new Vector3(9, 0, -1));
		// A tap at (9, 0, -1), outside the rooms, shrinks the map back to its corner rect and
		// restores the joystick, leaving the walker where it was.
		Assert.Equal(new Rect(0.03f, 0.7f, 0.25f, 0.25f), map.rect);
		Assert.True(canvas.Find("JoyStick").GetComponent<Image>().enabled);
		Assert.False(walker.GetComponent<DragSmallPerson>().enabled);
		Near(new Vector3(6, 1.31f, -2), walker.position);
		Scene.NoExceptions();
	}

	[Fact]
	public void ViewsRenderFlashesThenOpensTheRenderWindow()
	{
		Start3D();
		GameObject cover = canvas.Find("RenderCover").gameObject;
		Engine.Click(canvas.Find("tr/Btn_Render").gameObject);
		Scene.Step(0.1f);
		// The cover flashes first. The render window opens only once the cover hides, and the
		// cover's alpha is left at 1.
		Assert.True(cover.activeSelf);
		Assert.False(canvas.Find("RenderWindow").gameObject.activeSelf);
		Scene.Step(0.5f);
		Assert.False(cover.activeSelf);
		Assert.Equal(1f, cover.GetComponent<Image>().color.a);
		Assert.True(canvas.Find("RenderWindow").gameObject.activeSelf);
		Scene.NoExceptions();
	}

	[Fact]
	public void ViewsRenderWithoutAMarkedRoomShowsTheTip()
	{
		Start3D();
		// Mode 1 (rendering at a placed marker) is set by nothing in the code today.
		UILogic.RenderMode = 1;
		Click("tr/Btn_Render");
		// RenderMode is static, so it is set back to 2 right after the click, before any assert
		// can fail.
		UILogic.RenderMode = 2;
		// The tip is read straight from the warning text without waiting, and neither the render
		// window nor the cover opens.
		Assert.Equal("请把标记放置在房间中!", canvas.Find("WarningWindow/text").GetComponent<Text>().text);
		Assert.False(canvas.Find("RenderWindow").gameObject.activeSelf);
		Assert.False(canvas.Find("RenderCover").gameObject.activeSelf);
	}
}
