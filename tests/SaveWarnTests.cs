/*
 * Drives the sample design through editing, saving, leaving, low memory, reloading and server
 * errors, and checks what reaches the fake server, the host and the warning window. Each test
 * loads a scene, acts through Engine.Click on Canvas paths or direct calls, and then waits with
 * WaitFor or Program.Run until the expected warning or state appears, because server answers
 * arrive over later frames. MoveSofa is the shared edit: one move between two RecordCanvasStep
 * calls. Saved payloads are read back by decrypting the server's entry for the sample design with
 * DES and parsing its models array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using com.cytevio.cy.jz.u3d;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveWarnTests
{
	/// <summary>
	/// Item numbers of the sofa and the bed in the sample design; Piece looks furniture up by
	/// these.
	/// </summary>
	const string Sofa = "a3f0c1d28f0a11e7b62200163e0e72dc", Bed = "c5d2e3b48f0a11e7b62200163e0e72dc";

	static GameObject UI(string path)
	{
		return Scene.Find("Canvas").transform.Find(path).gameObject;
	}

	static Furniture Piece(string itemNo)
	{
		// Single throws when no active piece, or more than one, has the item number, so once the
		// sofa is copied the test looks pieces up by ID instead.
		return Scene.Find("models").GetComponentsInChildren<Furniture>().Single(f => f.ItemNo == itemNo);
	}

	// Moves the sofa and records the step before and after, as a drag in the 2D view does.
	static void MoveSofa()
	{
		Furniture sofa = Piece(Sofa);
		SaveManager.GetInstance.RecordCanvasStep(sofa);
		// Only x and z change. The save stores them in centimetres with z negated, so 1.5 becomes
		// x 150 and -1.8 becomes y 180, as the first test asserts.
		sofa.transform.position = new Vector3(1.5f, sofa.transform.position.y, -1.8f);
		SaveManager.GetInstance.RecordCanvasStep(sofa);
	}

	static string Shown()
	{
		// Null while the window is hidden, so a test can assert that no warning is up.
		return UI("WarningWindow").activeSelf ? UI("WarningWindow/text").GetComponent<Text>().text : null;
	}

	// Frames until the condition holds, giving the server's answers real time to come.
	static void WaitFor(string warning)
	{
		// The first argument to Program.Run is in seconds, as Scene.Step passes its seconds
		// straight through; on failure the message shows whatever was on screen instead.
		Assert.True(Program.Run(30, () => Shown() == warning), "no warning " + warning + ", shown: " + Shown());
	}

	[Fact]
	public void SavePostsTheEditedDesignAndFreesDeletedPieces()
	{
		Scene.LoadSample();
		MoveSofa();
		// btn1 acts on the chosen piece, so the bed is chosen first; the click raises a delete
		// confirmation that OK accepts.
		Piece(Bed).IsChosen = true;
		Engine.Click(UI("tm/Image/btn1"));
		WaitFor("是否确定删除该家具? ");
		Engine.Click(UI("WarningWindow/btn_ok"));
		Scene.Step(0.5f);
		// Right after the delete the bed's model is still cached; only the later save frees it, as
		// the check after the save shows.
		Assert.True(Scene.Find("CreateWorld").GetComponent<CreateWorld>().modelCache.ContainsKey(Bed));
		Engine.Click(UI("tl/SaveDesign/btn3"));
		WaitFor("保存成功");
		// The server keeps the last upload per design ID as DES-encrypted JSON.
		JsonArray models = JsonNode.Parse(DES.Decrypt(Program.Server.Saved[Program.SampleDesign]))["models"].AsArray();
		JsonNode sofa = Assert.Single(models);
		Assert.Equal(Sofa, (string)sofa["itemNo"]);
		Assert.Equal(150, (double)sofa["x"], 1);
		Assert.Equal(180, (double)sofa["y"], 1);
		// After the save the step count is back to 1, and the deleted bed's object is gone from
		// models.
		Assert.Equal(1, SaveManager.GetInstance.GetNowMaxStepCount());
		Assert.Equal(1, Scene.Find("models").transform.childCount);
		Assert.False(Scene.Find("CreateWorld").GetComponent<CreateWorld>().modelCache.ContainsKey(Bed));

		// A copy of the sofa, the sofa deleted, a second save: neither deleted piece is sent, and
		// the copy keeps the item's model and picture.
		Piece(Sofa).IsChosen = true;
		// btn2 copies the chosen sofa. m1 is the original's ID, and the copy is the only other
		// active piece.
		Engine.Click(UI("tm/Image/btn2"));
		Furniture m1 = Scene.Find("models").GetComponentsInChildren<Furniture>().Single(f => f.ID == "m1");
		Furniture copy = Scene.Find("models").GetComponentsInChildren<Furniture>().Single(f => f.ID != "m1");
		Engine.Click(UI("tm/Image/btn1"));
		WaitFor("是否确定删除该家具? ");
		Engine.Click(UI("WarningWindow/btn_ok"));
		Scene.Step(0.5f);
		// The deleted original is only hidden, not removed, until the next save.
		Assert.False(m1.gameObject.activeSelf);
		Engine.Click(UI("tl/SaveDesign/btn3"));
		WaitFor("保存成功");
		models = JsonNode.Parse(DES.Decrypt(Program.Server.Saved[Program.SampleDesign]))["models"].AsArray();
		// Saved entries carry the piece's ID under name, so only the copy was sent.
		Assert.Equal(copy.ID, (string)Assert.Single(models)["name"]);
		Assert.True(Scene.Find("CreateWorld").GetComponent<CreateWorld>().modelCache.ContainsKey(Sofa));
		// Implicit bool of a Unity object: the copy's 2D sprite still has its texture.
		Assert.True(copy.transform.Find("2D").GetComponent<SpriteRenderer>().sprite.texture);
		Scene.NoExceptions();
	}

	[Fact]
	public void BackLeavesWalkingThenAsksToSaveAndTellsTheHost()
	{
		Scene.LoadSample();
		// Switches to 3D, then Toggle2 enters walking, which brings up the FPSController.
		Engine.Click(UI("tr/Btn_2Dor3D"));
		Engine.Click(UI("tr/Node_Mode_New/ToggleGroup/Toggle2"));
		Scene.Step(0.5f);
		Assert.True(Scene.Find("CameraController/FPSController"));
		// The first Back only leaves walking: the controller is gone and the host has been told
		// nothing.
		Engine.Click(UI("tr/Btn_Back"));
		Scene.Step(1);
		Assert.False(Scene.Find("CameraController/FPSController"));
		Assert.Empty(U3dActivity.ButtonActions);

		// With an unsaved move, Back asks whether to save, using its own button labels.
		MoveSofa();
		Engine.Click(UI("tr/Btn_Back"));
		WaitFor("是否将更改保存到方案中？");
		Assert.Equal("保存", UI("WarningWindow/btn_ok/Text").GetComponent<Text>().text);
		Assert.Equal("不保存", UI("WarningWindow/btn_cancel/Text").GetComponent<Text>().text);
		// Not saving still tells the host and clears the floors, and no save is logged.
		Engine.Click(UI("WarningWindow/btn_cancel"));
		Scene.Step(1);
		Assert.Equal(new[] { "Back To Main" }, U3dActivity.ButtonActions);
		Assert.Equal(0, Scene.Find("floors").transform.childCount);
		Assert.DoesNotContain("保存编辑", Scene.Logs);
		Scene.NoExceptions();
	}

	[Fact]
	public void BackThenSaveSavesAndTellsTheHost()
	{
		Scene.LoadSample();
		MoveSofa();
		Engine.Click(UI("tr/Btn_Back"));
		WaitFor("是否将更改保存到方案中？");
		Engine.Click(UI("WarningWindow/btn_ok"));
		// Waits until both the host action and the server upload have happened before checking
		// either.
		Assert.True(Program.Run(30, () => U3dActivity.ButtonActions.Count > 0 && Program.Server.Saved.Count > 0));
		Assert.Equal(new[] { "Back To Main" }, U3dActivity.ButtonActions);
		// The moved sofa's x of 1.5 m appears as 150 in the upload.
		Assert.Contains("\"x\":150", DES.Decrypt(Program.Server.Saved[Program.SampleDesign]));
		Scene.NoExceptions();
	}

	[Fact]
	public void LowMemoryClosesPopupsClearsTheWorldAndLeaves()
	{
		Scene.LoadSample();
		Engine.Click(UI("tr/Btn_Furniture"));
		Scene.Step(1);
		Assert.True(UI("ItemListWindow").activeSelf);
		// A tip is already showing, so the low-memory warning has to take its place.
		WarningManager.errors.Add(new WarningModel("保存成功", null, null, 1));
		WaitFor("保存成功");
		Scene.Find("CreateWorld").GetComponent<CreateWorld>().OnNotificationLowMemoryWarning();
		WaitFor("内存不足！");
		// The warning closes the open item list and offers only an OK button.
		Assert.False(UI("ItemListWindow").activeSelf);
		Assert.False(UI("WarningWindow/btn_cancel").activeSelf);
		// A second later it is still up. The models are already cleared, but the host is told only
		// after OK.
		Scene.Step(1);
		Assert.Equal("内存不足！", Shown());
		Assert.Equal(0, Scene.Find("models").transform.childCount);
		Assert.Empty(U3dActivity.ButtonActions);
		Engine.Click(UI("WarningWindow/btn_ok"));
		Scene.Step(1);
		Assert.Equal(new[] { "Back To Main" }, U3dActivity.ButtonActions);
		Scene.NoExceptions();
	}

	[Fact]
	public void ReloadWithAPieceSelectedRebuildsTheSavedDesign()
	{
		Scene.LoadSample();
		MoveSofa();
		Engine.Click(UI("tl/SaveDesign/btn3"));
		WaitFor("保存成功");
		// An unsaved move and a chosen piece before the reload; the rebuild must ignore both.
		Piece(Sofa).transform.position = new Vector3(2, 0.01f, -2.2f);
		Piece(Sofa).IsChosen = true;
		Scene.Logs.Clear();
		// Rebuilds from the server's saved design; the log line marks the end of loading.
		CreateWorld.RefreshWorldAgain();
		Assert.True(Program.Run(30, () => Scene.Logs.Contains("加载完成")));
		// Counts of the sample design's floors, walls, doors and models.
		Assert.Equal(2, Scene.Find("floors").transform.childCount);
		Assert.Equal(7, Scene.Find("walls").transform.childCount);
		Assert.Equal(2, Scene.Find("doors").transform.childCount);
		Assert.Equal(2, Scene.Find("models").transform.childCount);
		// The sofa is back at the saved z of -1.8, not the unsaved -2.2.
		Assert.Equal(-1.8f, Piece(Sofa).transform.position.z, 2);
		Assert.Equal(1, SaveManager.GetInstance.GetNowMaxStepCount());
		Scene.NoExceptions();
	}

	[Fact]
	public void ServerErrorWhileLoadingShowsAsWarning()
	{
		// Loads without waiting; the token is cleared right after, and the server's refusal shows
		// as a warning with nothing built.
		Scene.Load(Program.SampleDesign);
		U3dActivity.setStringForKey("token", "");
		WaitFor("未登陆");
		Scene.Step(1);
		Assert.Equal(0, Scene.Find("floors").transform.childCount);
	}

	[Fact]
	public void ErrorAnswersBecomeWarningsAndSkipTheCallback()
	{
		Program.StartServer();
		Engine.Reset();
		WarningManager.errors.Clear();
		bool called = false;
		// Sent before a token is set, so this request gets the login error; the other three cover
		// an unknown item, a save to a missing design and an unknown path.
		NetManager.SendHttpRequest("/deco/item/detail/?no=x", null, d => called = true);
		U3dActivity.setStringForKey("token", "t");
		NetManager.SendHttpRequest("/deco/item/detail/?no=x", null, d => called = true);
		NetManager.SendHttpRequest("/deco/design/save/", new Dictionary<string, object> { ["no"] = "x1", ["data"] = "" }, d => called = true);
		NetManager.SendHttpRequest("/nothing/", null, d => called = true);
		Assert.True(Program.Run(30, () => WarningManager.errors.Count == 4), string.Join(",", WarningManager.errors.Select(m => m.value)));
		// Both lists are sorted, so the order in which answers arrive does not matter.
		Assert.Equal(new[] { "未登陆", "未知错误", "方案x1不存在", "获取数据失败" }.OrderBy(s => s), WarningManager.errors.Select(m => m.value).OrderBy(s => s));
		// No callback ran for any of the error answers.
		Assert.False(called);
	}

	[Fact]
	public void WarningsShowOneAtATimeAsTipOneButtonOrTwo()
	{
		Scene.LoadSample();
		List<string> results = new List<string>();
		System.Action<bool> action = b => { };
		// Duration only makes a tip without buttons; one callback gives a single OK button; the
		// two-button form adds a cancel callback, a negative duration, labels, and a value handed
		// to the cancel callback.
		WarningManager.errors.Add(new WarningModel("tip", null, null, 1));
		WarningManager.errors.Add(new WarningModel("one", a => results.Add("ok " + (a == null))));
		WarningManager.errors.Add(new WarningModel("two", a => results.Add("ok"), a => results.Add("cancel " + (a == action)), -1f, "是", "否", action));
		WaitFor("tip");
		Assert.False(UI("WarningWindow/btn_ok").activeSelf);
		Assert.False(UI("WarningWindow/btn_cancel").activeSelf);
		// Half a second later the tip is still up; it then gives way to the next queued warning.
		Scene.Step(0.5f);
		Assert.Equal("tip", Shown());
		WaitFor("one");
		// The lone OK button sits centred at (0, -90, 0).
		Assert.Equal(new Vector3(0, -90, 0), UI("WarningWindow/btn_ok").transform.localPosition);
		Assert.False(UI("WarningWindow/btn_cancel").activeSelf);
		Engine.Click(UI("WarningWindow/btn_ok"));
		WaitFor("two");
		Assert.Equal("否", UI("WarningWindow/btn_cancel/Text").GetComponent<Text>().text);
		Engine.Click(UI("WarningWindow/btn_cancel"));
		Scene.Step(0.5f);
		Assert.Null(Shown());
		// The OK callback got null, and the cancel callback got the action passed as the last
		// argument; the second warning's OK callback never ran.
		Assert.Equal(new[] { "ok True", "cancel True" }, results);
		Scene.NoExceptions();
	}
}
