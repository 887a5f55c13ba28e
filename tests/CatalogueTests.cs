/*
 * Taps through the furniture catalogue of the sample scene and reads the UI back by path: the list
 * window's three category columns and items table, the detail window, and the pieces under
 * "models". Click waits with Program.Run until the shown item names change, then steps a second.
 * Settle serves taps that should change nothing. Most tests end with Scene.NoExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CatalogueTests
{
	const string Sofa = "a3f0c1d28f0a11e7b62200163e0e72dc";
	const string Table = "b4e1d2c38f0a11e7b62200163e0e72dc";

	static Transform Window(string name)
	{
		return Scene.Find("Canvas").transform.Find(name);
	}

	static IEnumerable<Transform> Children(Transform t)
	{
		return Enumerable.Range(0, t.childCount).Select(t.GetChild);
	}

	static List<GameObject> Cells(string table)
	{
		// Only active children whose names start with "cell" count, so switched-off cells drop out
		// of every count and name list.
		return Children(Window("ItemListWindow").Find(table)).Where(t => t.gameObject.activeSelf && t.name.StartsWith("cell")).Select(t => t.gameObject).ToList();
	}

	static string[] Names(string table)
	{
		return Cells(table).Select(c => c.transform.Find("Button/Text").GetComponent<Text>().text).ToArray();
	}

	static List<Transform> Items()
	{
		// Flattens the active children of every item cell: a first page of 6 cells with 4 each
		// gives the 24 seen in the paging test.
		return Cells("items").SelectMany(c => Children(c.transform)).Where(t => t.gameObject.activeSelf).ToList();
	}

	static string[] ItemNames()
	{
		return Items().Select(t => t.Find("Text").GetComponent<Text>().text).ToArray();
	}

	// Taps a cell and waits for the item list to change (the slides take half a second).
	static void Pick(string table, string name)
	{
		Click(Cells(table).First(c => c.transform.Find("Button/Text").GetComponent<Text>().text == name).gameObject);
	}

	static void Click(GameObject go)
	{
		string[] before = ItemNames();
		Engine.Click(go);
		// The result is not checked, so a tap that leaves the names unchanged only waits out the
		// limit; taps expected to change nothing use Settle.
		Program.Run(30, () => !ItemNames().SequenceEqual(before));
		Scene.Step(1);
	}

	// For a tap that should change nothing: time for an answer to come back.
	static void Settle()
	{
		// 300 ms of wall time, then a second of scene time, so an answer that did arrive is
		// applied before the assertions.
		Thread.Sleep(300);
		Scene.Step(1);
	}

	static float SlidX(string table)
	{
		// In these tests a shown category2 sits at 923.5, a shown category3 at 817.25 and a hidden
		// column at 1136.
		return Window("ItemListWindow").Find(table).GetComponent<RectTransform>().anchoredPosition.x;
	}

	static void OpenCatalogue()
	{
		Scene.LoadSample();
		Engine.Click(Scene.Find("Canvas/tr/Btn_Furniture"));
		Assert.True(Program.Run(30, () => Items().Count > 0));
	}

	static Furniture[] Pieces()
	{
		// Includes inactive pieces, so a sofa that a replace switched off is still counted.
		return Scene.Find("models").GetComponentsInChildren<Furniture>(true);
	}

	[Fact]
	public void FurnitureButtonShowsCategoryLevelsAndTheirItems()
	{
		OpenCatalogue();
		Assert.Equal(new[] { "全部", "我的收藏", "我的模型", "家具", "门窗" }, Names("category1"));
		Assert.Equal(6, Cells("items").Count);
		Assert.All(Cells("items"), c => Assert.Equal(4, Children(c.transform).Count(t => t.gameObject.activeSelf)));
		Pick("category1", "家具");
		Assert.Equal(new[] { "全部", "客厅", "卧室", "", "", "" }, Names("category2"));
		Assert.Equal(923.5f, SlidX("category2"));
		Pick("category2", "客厅");
		Assert.Equal(new[] { "沙发", "茶几", "", "", "", "" }, Names("category3"));
		Assert.Equal(817.25f, SlidX("category3"));
		Pick("category3", "沙发");
		Assert.Equal(new[] { "三人沙发" }, ItemNames());
		Scene.NoExceptions();
	}

	[Fact]
	public void HidingTheColumnsWhileTheySlideInHidesThem()
	{
		OpenCatalogue();
		// Clicks without Pick's wait: 0.2 s in, the column is still sliding when hide is tapped,
		// and a second later it must rest at the hidden 1136, not the shown 923.5.
		Engine.Click(Cells("category1").First(c => c.transform.Find("Button/Text").GetComponent<Text>().text == "家具"));
		Scene.Step(0.2f);
		Engine.Click(Window("ItemListWindow").Find("btn_hideCategory").gameObject);
		Scene.Step(1);
		Assert.Equal(1136f, SlidX("category2"));
	}

	[Fact]
	public void FavouritesOwnModelsAndSearchAskTheirAddresses()
	{
		OpenCatalogue();
		Pick("category1", "我的收藏");
		Assert.Equal(new[] { "三人沙发", "双人床" }, ItemNames());
		Assert.Equal(1136f, SlidX("category2"));
		Pick("category1", "我的模型");
		Assert.Equal(new[] { "方形茶几" }, ItemNames());
		InputField search = Window("ItemListWindow").GetComponent<ItemListWindow>().input_search;
		// An empty query goes through Settle, because the list must stay as it was.
		search.text = "";
		Engine.Click(Window("ItemListWindow").Find("btn_search").gameObject);
		Settle();
		Assert.Equal(new[] { "方形茶几" }, ItemNames());
		search.text = "床";
		Click(Window("ItemListWindow").Find("btn_search").gameObject);
		Assert.Equal(new[] { "双人床" }, ItemNames());
		search.text = "沙发&床";
		Click(Window("ItemListWindow").Find("btn_search").gameObject);
		Assert.Empty(ItemNames());
		Scene.NoExceptions();
	}

	[Fact]
	public void ScrollingToTheEndLoadsTheNextPageUntilNoneIsLeft()
	{
		OpenCatalogue();
		Pick("category1", "家具");
		Pick("category2", "客厅");
		Pick("category3", "茶几");
		Assert.Equal(24, Items().Count);
		ScrollRect scroll = Window("ItemListWindow").Find("items").GetComponent<ScrollRect>();
		// 0 is the bottom; the change event loads the next page, and the wait ends when 30 items
		// show.
		scroll.verticalNormalizedPosition = 0;
		Assert.True(Program.Run(30, () => Items().Count == 30));
		Assert.Equal(new[] { "方形茶几29", "方形茶几30" }, ItemNames().Skip(28));
		// Up and down to the end again: the page after the last one adds nothing.
		scroll.verticalNormalizedPosition = 0.5f;
		scroll.verticalNormalizedPosition = 0;
		Settle();
		// Each time the bottom is reached, the end message is logged, giving two; 30 items fill 8
		// cells, since 30 divided by 4 per cell rounds up to 8.
		Assert.Equal(2, Scene.Logs.Count(l => l.StartsWith("物品列表到底了")));
		Assert.Equal(8, Cells("items").Count);
		Pick("category3", "沙发");
		Assert.Equal(1, scroll.verticalNormalizedPosition);
		Scene.NoExceptions();
	}

	[Fact]
	public void ItemDetailShowsSizeAndCachedPreviewAndApplyPlacesItAtTheViewCentre()
	{
		OpenCatalogue();
		// Removing the preview cache makes the sprite below be fetched and its file written anew.
		if (Directory.Exists(Path.Combine(Application.persistentDataPath, "Preview")))
			Directory.Delete(Path.Combine(Application.persistentDataPath, "Preview"), true);
		Pick("category1", "我的收藏");
		Transform detail = Window("ItemDetailWindow");
		Image img = detail.GetComponent<ItemDetailWindow>().img;
		Engine.Click(Items()[0].gameObject);
		Assert.True(detail.gameObject.activeSelf);
		Assert.Equal("名称：三人沙发", detail.Find("text_name").GetComponent<Text>().text);
		Assert.Equal("尺寸：长85cm 宽200cm 高80cm", detail.Find("text_size").GetComponent<Text>().text);
		Assert.True(Program.Run(30, () => img.sprite != null));
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Preview/item/e71b9c4a8f0b11e7850100163e0e72dc/top.png")));
		Engine.Click(detail.Find("btn_close").gameObject);
		Assert.False(detail.gameObject.activeSelf);
		Engine.Click(Items()[0].gameObject);
		// Reopening shows the sprite at once, with no wait.
		Assert.NotNull(img.sprite);

		Engine.Click(detail.Find("btn_apply").gameObject);
		Assert.False(Window("ItemListWindow").gameObject.activeSelf);
		Assert.True(Program.Run(30, () => Pieces().Length == 3));
		// The new piece is the one whose ID is neither m1 nor m2; it lands at the 2D edit camera's
		// x and z.
		Furniture added = Pieces().Single(f => f.ID != "m1" && f.ID != "m2");
		Assert.Equal(Sofa, added.ItemNo);
		Vector3 centre = Scene.Find("CameraController/2DEditCamera").transform.position;
		Assert.Equal(centre.x, added.transform.position.x, 2);
		Assert.Equal(centre.z, added.transform.position.z, 2);
		Scene.NoExceptions();
	}

	[Fact]
	public void ALateDetailAnswerLeavesTheItemShownSince()
	{
		OpenCatalogue();
		Pick("category1", "我的收藏");
		// Table with its last two characters replaced; removing its entry from ItemManager's
		// private m_items by reflection makes the detail window ask for it again.
		string table30 = Table.Substring(0, 30) + "1e";
		((Dictionary<string, ItemManager.ItemDetailData>)typeof(ItemManager).GetField("m_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ItemManager.GetInstance)).Remove(table30);
		Transform detail = Window("ItemDetailWindow");
		// The window is opened for that item, closed at once, then reopened for the first
		// favourite, so the first answer arrives while another item is shown, and the window must
		// still name the favourite afterwards.
		PopupManager.ShowWindow("ItemDetailWindow", table30, "true");
		Engine.Click(detail.Find("btn_close").gameObject);
		Engine.Click(Items()[0].gameObject);
		Assert.True(Program.Run(30, () => ItemManager.GetInstance.GetItem(table30) != null));
		Scene.Step(0.1f);
		Assert.Equal("名称：三人沙发", detail.Find("text_name").GetComponent<Text>().text);
		Scene.NoExceptions();
	}

	[Fact]
	public void ApplyInThe3DViewPlacesTheItem()
	{
		OpenCatalogue();
		Engine.Click(Scene.Find("Canvas/tr/Btn_2Dor3D"));
		Scene.Step(1);
		Pick("category1", "我的收藏");
		Engine.Click(Items()[0].gameObject);
		Scene.Step(0.1f);
		Engine.Click(Window("ItemDetailWindow").Find("btn_apply").gameObject);
		Assert.True(Program.Run(30, () => Pieces().Length == 3));
		Assert.Equal(Sofa, Pieces().Single(f => f.ID != "m1" && f.ID != "m2").ItemNo);
		Scene.NoExceptions();
	}

	[Fact]
	public void ReplaceJumpsToThePiecesCategoriesAndSwapsItInPlace()
	{
		// m1 is marked chosen, and the menu's btn4 opens the catalogue on that piece's categories
		// and search text.
		Scene.LoadSample();
		Furniture sofa = Pieces().Single(f => f.ID == "m1");
		Vector3 at = sofa.transform.position;
		sofa.IsChosen = true;
		Engine.Click(Scene.Find("Canvas/tm/Image/btn4"));
		Assert.True(Program.Run(30, () => Items().Count > 0));
		Scene.Step(1);
		Assert.Equal(new[] { "三人沙发" }, ItemNames());
		Assert.Equal("沙发", Window("ItemListWindow").GetComponent<ItemListWindow>().input_search.text);
		Assert.Equal(923.5f, SlidX("category2"));
		Assert.Equal(817.25f, SlidX("category3"));

		Pick("category3", "茶几");
		Engine.Click(Items()[0].gameObject);
		Scene.Step(0.1f);
		Engine.Click(Window("ItemDetailWindow").Find("btn_apply").gameObject);
		// Three pieces counting the inactive one, two of them active: the table has been added and
		// the old sofa switched off, its ID m1 passed to the table.
		Assert.True(Program.Run(30, () => Pieces().Count(f => f.gameObject.activeSelf) == 2 && Pieces().Length == 3));
		Furniture swapped = Pieces().Single(f => f.ID == "m1");
		Assert.Equal(Table, swapped.ItemNo);
		Assert.Equal(at.x, swapped.transform.position.x, 2);
		Assert.Equal(at.z, swapped.transform.position.z, 2);
		Assert.False(sofa.gameObject.activeSelf);
		Assert.NotEqual("m1", sofa.ID);
		Scene.NoExceptions();
	}

	[Fact]
	public void AnItemNotRecordedPlacesNothing()
	{
		OpenCatalogue();
		// An item number the catalogue does not list closes the list window and adds nothing; an
		// empty one shows the not-found warning, still adding nothing.
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.ADD_FURNITURE_TO_SCENE, new Dictionary<string, string> { ["itemNo"] = "ffffffffffffffffffffffffffffffff" }, null));
		Scene.Step(2);
		Assert.False(Window("ItemListWindow").gameObject.activeSelf);
		Assert.Equal(2, Scene.Find("models").transform.childCount);
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.ADD_FURNITURE_TO_SCENE, new Dictionary<string, string> { ["itemNo"] = "" }, null));
		Assert.True(Program.Run(30, () => Window("WarningWindow").gameObject.activeSelf));
		Assert.Equal("找不到该物品", Window("WarningWindow").Find("text").GetComponent<Text>().text);
		Assert.Equal(2, Scene.Find("models").transform.childCount);
		Scene.NoExceptions();
	}
}
