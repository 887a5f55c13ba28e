/*
 * Drives 2D editing of the sample scene with simulated touches and UI clicks, and checks pieces,
 * selection board, rulers, menu bar, camera and undo history. Touch sets one touch through
 * Input.SetTouches and steps 0.07 s, so a tap takes two frames and a drag takes its steps plus
 * two. Screen points come from the 2D edit camera. Every test calls LoadSample first, which fills
 * the three fields.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>2D furniture editing, the furniture menu, undo and redo, through touches and the UI buttons.</summary>
public class Edit2DTests
{
	Transform ui;
	Camera cam;
	Furniture sofa;

	void LoadSample()
	{
		Scene.LoadSample();
		ui = Scene.Find("Canvas").transform;
		cam = Scene.Find("CameraController/2DEditCamera").GetComponent<Camera>();
		sofa = Pieces().Single(f => f.ItemNo == "a3f0c1d28f0a11e7b62200163e0e72dc");
	}

	static Furniture[] Pieces()
	{
		// Without includeInactive, so deleted pieces, which are switched off, drop out; the copy
		// lookups rely on this.
		return Scene.Find("models").GetComponentsInChildren<Furniture>();
	}

	Vector2 OnScreen(Transform t)
	{
		return cam.WorldToScreenPoint(t.position);
	}

	static void Touch(Vector2 p, TouchPhase phase)
	{
		Input.SetTouches(new Touch { position = p, phase = phase });
		Scene.Step(0.07f);
	}

	void Tap(Furniture f)
	{
		// Taps the child named 2D, which holds the sprite, not the piece's own position.
		Vector2 p = OnScreen(f.transform.Find("2D"));
		Touch(p, TouchPhase.Began);
		Touch(p, TouchPhase.Ended);
	}

	static void Drag(Vector2 from, Vector2 by, int steps = 10)
	{
		Touch(from, TouchPhase.Began);
		for (int i = 1; i <= steps; i++)
			Touch(from + by * i / steps, TouchPhase.Moved);
		Touch(from + by, TouchPhase.Ended);
	}

	void Click(string path)
	{
		Engine.Click(ui.Find(path).gameObject);
		Scene.Step(0.1f);
	}

	bool Lit(string button)
	{
		// A button counts as lit when its image's red channel is exactly 1; btn1 is undo and btn2
		// redo.
		return ui.Find("tl/SaveDesign/" + button + "/Image").GetComponent<Image>().color.r == 1;
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.001f, expected + " != " + actual);
	}

	static string Text(string path)
	{
		return Scene.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void TapSelectsWithFrameHandlesAndRulersDragMovesAndASecondTapDeselects()
	{
		LoadSample();
		Tap(sofa);
		Assert.True(sofa.IsChosen);
		Transform board = Scene.Find("2DFurnitureBoardSprite").transform;
		Assert.Same(sofa.transform.Find("2D"), board.parent);
		Assert.Equal(8, board.GetComponentsInChildren<BoxCollider>().Length);
		Assert.Equal("2.00m", Text("2DFurnitureBoardSprite/labels/width"));
		Assert.Equal("0.85m", Text("2DFurnitureBoardSprite/labels/height"));
		Assert.Equal("0.90m", Text("2DFurnitureDistanceSprite/Canvas-leftLine/value"));
		Assert.Equal("0.94m", Text("2DFurnitureDistanceSprite/Canvas-rightLine/value"));
		Assert.Equal("1.68m", Text("2DFurnitureDistanceSprite/Canvas-topLine/value"));
		Assert.Equal("0.28m", Text("2DFurnitureDistanceSprite/Canvas-bottomLine/value"));
		// The menu bar sits at y -45 while a piece is chosen and at 45 when none is.
		Assert.Equal(new Vector2(0, -45), ui.Find("tm/Image").GetComponent<RectTransform>().anchoredPosition);

		// 50 px to the right at 135 px a metre.
		Drag(OnScreen(sofa.transform), new Vector2(50, 0));
		// An orthographic camera spans 2 × orthographicSize over the screen height, so this turns
		// pixels into metres: 50 px at 135 px a metre is about 0.37 m, leaving the right ruler
		// near 0.57 m.
		float moved = 50 * 2 * cam.orthographicSize / Screen.height;
		Assert.Equal(2 + moved, sofa.transform.position.x, 2);
		Assert.Equal(-2.2f, sofa.transform.position.z, 2);
		Assert.Equal((0.94f - moved).ToString("f2") + "m", Text("2DFurnitureDistanceSprite/Canvas-rightLine/value"));

		Tap(sofa);
		Assert.False(sofa.IsChosen);
		Assert.Null(board.parent);
		Assert.Equal(new Vector2(0, 45), ui.Find("tm/Image").GetComponent<RectTransform>().anchoredPosition);
		Scene.NoExceptions();
	}

	[Fact]
	public void TheTwoDButtonSwitchesTheEditCameraAndTheTouchHandling()
	{
		LoadSample();
		Assert.True(cam.gameObject.activeSelf);
		Near(Vector3.down, cam.transform.forward);
		Assert.All(Pieces(), f => Assert.True(f.enabled));

		Click("tr/Btn_2Dor3D");
		Assert.False(cam.gameObject.activeSelf);
		Assert.All(Pieces(), f => Assert.False(f.enabled));

		Click("tr/Btn_2Dor3D");
		Assert.True(cam.gameObject.activeSelf);
		Near(Vector3.down, cam.transform.forward);
		Tap(sofa);
		Assert.True(sofa.IsChosen);
	}

	[Fact]
	public void APieceStaysInItsRoomSlidesAlongTheWallAndScrollsTheViewAtTheEdge()
	{
		LoadSample();
		Tap(sofa);
		// Far past the left wall: the left edge stops on the wall's inner face at x = 0.1.
		Drag(OnScreen(sofa.transform), new Vector2(-300, 0), 30);
		// With half the 2.00 m width on each side, a left edge at 0.1 puts the centre at 1.1.
		Assert.InRange(sofa.transform.position.x, 1.1f, 1.2f);
		// Up and into the wall: it slides along it.
		Drag(OnScreen(sofa.transform), new Vector2(-60, 60), 12);
		Assert.InRange(sofa.transform.position.x, 1.1f, 1.2f);
		Assert.Equal(-2.2f + 60 * 2 * cam.orthographicSize / Screen.height, sofa.transform.position.z, 1);
		// Pulled back from the wall, the left ruler that the wall hid shows again.
		Assert.Null(Scene.Find("2DFurnitureDistanceSprite/Canvas-leftLine"));
		Drag(OnScreen(sofa.transform), new Vector2(100, 0));
		// Rulers read as distances from the centre: left is x - 1.1 and right is 2.94 - x; at the
		// starting x = 2 these give the 0.90 m and 0.94 m checked in the first test.
		Assert.Equal((sofa.transform.position.x - 1.1f).ToString("f2") + "m", Text("2DFurnitureDistanceSprite/Canvas-leftLine/value"));
		Assert.Equal((2.94f - sofa.transform.position.x).ToString("f2") + "m", Text("2DFurnitureDistanceSprite/Canvas-rightLine/value"));

		float x = cam.transform.position.x;
		Vector2 p = OnScreen(sofa.transform);
		// Held at 50 px from the screen's left edge for half a second, the piece scrolls the
		// camera more than half a metre to the left.
		Touch(p, TouchPhase.Began);
		Touch(new Vector2(50, p.y), TouchPhase.Moved);
		Scene.Step(0.5f);
		Assert.True(cam.transform.position.x < x - 0.5f);
		Touch(new Vector2(50, p.y), TouchPhase.Ended);

		Tap(Pieces().Single(f => f != sofa));
		Assert.Equal(new Vector2(0, -45), ui.Find("tm/Image").GetComponent<RectTransform>().anchoredPosition);
		Scene.NoExceptions();
	}

	[Fact]
	public void TheRotationHandleSnapsWithinFiveDegreesOfEachFortyFiveDegrees()
	{
		LoadSample();
		Tap(sofa);
		Vector2 c = OnScreen(sofa.transform);
		// The handle's upper part, straight above the centre and clear of the picture's collider,
		// which the stand-in models' unit scale makes as tall as the handle's height.
		Vector2 start = OnScreen(Scene.Find("2DFurnitureRotationSprite").transform) + new Vector2(0, 14);
		Assert.Equal(c.x, start.x);
		// r and from are the finger's radius and start angle, in degrees, around the centre on
		// screen.
		float r = (start - c).magnitude, from = Mathf.Atan2(start.y - c.y, start.x - c.x) * Mathf.Rad2Deg;
		Touch(start, TouchPhase.Began);
		// Turning the finger clockwise by these angles turns the piece to them or to the snap.
		foreach (Vector2 turn in new Vector2[] { new Vector2(20, 20), new Vector2(47, 45), new Vector2(60, 60), new Vector2(87, 90), new Vector2(133, 135), new Vector2(190, 190) }) {
			// Subtracting from the start angle turns the finger clockwise on screen; 47, 87 and
			// 133 lie within 5 degrees of 45, 90 and 135 and snap to them, while 20, 60 and 190
			// are kept.
			float a = (from - turn.x) * Mathf.Deg2Rad;
			Touch(c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r, TouchPhase.Moved);
			Assert.Equal(turn.y, sofa.transform.eulerAngles.y, 1);
		}
		// Straight below the picture's centre: half a turn.
		Touch(new Vector2(OnScreen(sofa.transform.Find("2D")).x, c.y - r), TouchPhase.Moved);
		Assert.Equal(180, sofa.transform.eulerAngles.y, 1);
	}

	[Fact]
	public void ResizingNeverGoesBelowAQuarterAndCornersKeepTheRatio()
	{
		LoadSample();
		Tap(sofa);
		Transform board = Scene.Find("2DFurnitureBoardSprite").transform;
		Vector2 right = OnScreen(board.Find("right"));
		// Dragging the right handle onto the centre asks for zero width; the width stops between
		// 0.5 and 0.75, a quarter of the 2.00 m width being 0.5.
		Drag(right, OnScreen(sofa.transform) - right);
		float w = sofa.GetFurnitureSize().x;
		Assert.InRange(w, 0.5f, 0.75f);
		Assert.Equal(w, sofa.transform.localScale.x * sofa.GetComponent<BoxCollider>().size.x, 3);
		Assert.Equal(w.ToString("f2") + "m", Text("2DFurnitureBoardSprite/labels/width"));

		Vector2 size = sofa.GetFurnitureSize();
		Vector2 corner = OnScreen(board.Find("top-right"));
		// Pulling the top-right corner outward by half its offset grows the piece and keeps its
		// width-to-depth ratio to two places.
		Drag(corner, (corner - OnScreen(sofa.transform)) * 0.5f);
		Vector2 bigger = sofa.GetFurnitureSize();
		Assert.True(bigger.x > size.x);
		Assert.Equal(size.x / size.y, bigger.x / bigger.y, 2);
	}

	[Fact]
	public void TheMenuDeletesAfterAskingCopiesMirrorsReplacesAndShowsDetails()
	{
		LoadSample();
		Tap(sofa);
		// btn5 opens the detail window and btn4 the list window; closing both leaves no popup
		// open.
		Click("tm/Image/btn5");
		Assert.True(ui.Find("ItemDetailWindow").gameObject.activeSelf);
		Click("ItemDetailWindow/btn_close");
		Click("tm/Image/btn4");
		Assert.True(ui.Find("ItemListWindow").gameObject.activeSelf);
		Click("ItemListWindow/btn_close");
		Assert.False(PopupManager.IsPopupWindowOpen());

		// btn3 mirrors the piece with a negative x scale.
		Click("tm/Image/btn3");
		Assert.True(sofa.transform.localScale.x < 0);

		// btn2 places the copy, with its own ID, at the sofa's old position (2, 0.01, -2.2) and
		// moves the sofa to x 3.
		Click("tm/Image/btn2");
		Furniture copy = Pieces().Single(f => f.ItemNo == sofa.ItemNo && f != sofa);
		Near(new Vector3(2, 0.01f, -2.2f), copy.transform.position);
		Assert.Equal(3, sofa.transform.position.x, 3);
		Assert.NotEqual(sofa.ID, copy.ID);

		// btn1 only asks at first; the sofa is switched off after the warning's OK.
		Click("tm/Image/btn1");
		Assert.True(sofa.gameObject.activeSelf);
		Assert.Equal("是否确定删除该家具? ", Text("Canvas/WarningWindow/text"));
		Click("WarningWindow/btn_ok");
		Assert.False(sofa.gameObject.activeSelf);
		Scene.NoExceptions();
	}

	[Fact]
	public void OneUndoAfterOneMoveBringsThePieceBackAndRedoMovesItAgain()
	{
		LoadSample();
		Assert.False(Lit("btn1"));
		Assert.False(Lit("btn2"));
		Tap(sofa);
		Drag(OnScreen(sofa.transform), new Vector2(50, 0));
		Vector3 moved = sofa.transform.position;
		Assert.True(Lit("btn1"));
		Assert.False(Lit("btn2"));

		Click("tl/SaveDesign/btn1");
		Near(new Vector3(2, 0.01f, -2.2f), sofa.transform.position);
		Assert.False(Lit("btn1"));
		Assert.True(Lit("btn2"));

		Click("tl/SaveDesign/btn2");
		Near(moved, sofa.transform.position);
		Assert.True(Lit("btn1"));
		Assert.False(Lit("btn2"));
	}

	[Fact]
	public void HistoryStopsAtItsEndsAndUndoesGroupedAndRemovingSteps()
	{
		LoadSample();
		// With an empty history, undo and redo only log that they are at the first and the last
		// step.
		Click("tl/SaveDesign/btn1");
		Click("tl/SaveDesign/btn2");
		Assert.Contains("已经是第一步了", Scene.Logs);
		Assert.Contains("已经是最后一步了", Scene.Logs);

		Tap(sofa);
		Click("tm/Image/btn2");
		Furniture copy = Pieces().Single(f => f.ItemNo == sofa.ItemNo && f != sofa);
		// The copy is one history step: undo switches the copy off and puts the sofa back at x 2,
		// and redo does both again.
		Click("tl/SaveDesign/btn1");
		Assert.False(copy.gameObject.activeSelf);
		Assert.Equal(2, sofa.transform.position.x, 3);
		Click("tl/SaveDesign/btn2");
		Assert.True(copy.gameObject.activeSelf);
		Assert.Equal(3, sofa.transform.position.x, 3);

		Click("tm/Image/btn1");
		Click("WarningWindow/btn_ok");
		Assert.False(sofa.gameObject.activeSelf);
		// Undoing a delete switches the piece on again and lights redo.
		Click("tl/SaveDesign/btn1");
		Assert.True(sofa.gameObject.activeSelf);
		Assert.True(Lit("btn2"));
		Scene.NoExceptions();
	}
}
