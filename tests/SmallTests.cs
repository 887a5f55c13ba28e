/*
 * Tests small scene components, each on a reset engine with objects built by hand; the first
 * instead loads the sample to see the Lua entry script run. MainCamera builds a camera tagged
 * MainCamera so that Camera.main finds it, and Vector3Comparer compares vectors within 1e-3.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SmallTests
{
	static Camera MainCamera(Vector3 position, Vector3 euler)
	{
		GameObject go = new GameObject("Main Camera", typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = position;
		go.transform.eulerAngles = euler;
		return go.GetComponent<Camera>();
	}

	[Fact]
	public void StartRunsTheLuaEntryScript()
	{
		Scene.Load(Program.SampleDesign);
		Scene.Step(0.1f);
		Scene.NoExceptions();
		// The entry script's path is logged, and the script then logs that it started.
		Assert.Contains(Scene.Logs, l => l.EndsWith("/Assets/Resources/script_lua/main.lua"));
		Assert.Contains("main.lua started", Scene.Logs);
	}

	[Fact]
	public void BillBoardFacesTheMainCameraOnceThereIsOne()
	{
		Engine.Reset();
		GameObject board = new GameObject("board", typeof(BillBoardScript));
		board.transform.position = new Vector3(1, 0, 1);
		Engine.Step(0.1f);
		// With no main camera yet, the board keeps its default facing.
		Assert.Equal(Vector3.forward, board.transform.forward);
		MainCamera(new Vector3(1, 5, -3), Vector3.zero);
		Engine.Step(0.1f);
		// Camera at (1,5,-3), board at (1,0,1): board to camera is (0,5,-4), length √41 ≈ 6.403,
		// giving (0,0.7809,-0.6247), so the board faces the camera.
		Assert.Equal(new Vector3(0, 0.7809f, -0.6247f), board.transform.forward, new Vector3Comparer());
	}

	[Fact]
	public void AlwayRotateTurnsBySpeedTimesFrameTimeAboutZ()
	{
		Engine.Reset();
		AlwayRotate spinner = new GameObject("spinner", typeof(AlwayRotate)).GetComponent<AlwayRotate>();
		spinner.speed = 90;
		Engine.Step(0.5f);
		Engine.Step(0.5f);
		// Speed 90 over two 0.5 s steps is 90 degrees in all. The expected 270 is -90 read back in
		// the 0 to 360 range, so the turn runs in the negative direction.
		Assert.Equal(new Vector3(0, 0, 270), spinner.transform.localEulerAngles, new Vector3Comparer());
	}

	[Fact]
	public void RoundButtonImageGetsItsOwnRoundMaterial()
	{
		Engine.Reset();
		GameObject button = new GameObject("button", typeof(RectTransform), typeof(Image));
		button.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 40);
		button.GetComponent<Image>().color = new Color(1, 0, 0, 1);
		// Adding the component while the object is inactive delays its Awake and OnEnable until
		// SetActive(true), so the radius set on the same line is in place when they run.
		button.SetActive(false);
		button.AddComponent<RoundButtonImage>().radius = 8;
		button.SetActive(true);
		Material m = button.GetComponent<Image>().material;
		Assert.Equal("Custom/RoundButtonShader", m.shader.name);
		Assert.Equal(new Color(1, 0, 0, 1), m.GetColor("_Color"));
		Assert.Equal(120, m.GetFloat("_RealSizeX"));
		Assert.Equal(40, m.GetFloat("_RealSizeY"));
		Assert.Equal(8, m.GetFloat("_RADIUSBUCE"));
	}

	[Fact]
	public void UpdateMainCameraParmShowsTheXAngle()
	{
		Engine.Reset();
		Camera cam = MainCamera(Vector3.zero, new Vector3(30, 45, 0));
		Text text = new GameObject("angle", typeof(RectTransform), typeof(Text), typeof(UpdateMainCameraParm)).GetComponent<Text>();
		Engine.Step(0.1f);
		Assert.Equal("30°", text.text);
		cam.transform.eulerAngles = new Vector3(-10, 0, 0);
		Engine.Step(0.1f);
		// -10 degrees reads back as 350 because eulerAngles lie in 0 to 360.
		Assert.Equal("350°", text.text);
	}

	class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
	{
		public bool Equals(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-3f; }
		/// <summary>
		/// A constant hash sends every comparison to Equals, which is where the tolerance applies.
		/// </summary>
		public int GetHashCode(Vector3 v) { return 0; }
	}
}
