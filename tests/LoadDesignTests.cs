using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class LoadDesignTests
{
	[Fact]
	public void SampleDesignBuildsRoomsWallsOpeningsAndFurniture()
	{
		Scene.LoadSample();
		Scene.NoExceptions();
		Assert.Contains("加载完成", Scene.Logs);
		Assert.Equal(2, Scene.Find("floors").transform.childCount);
		Assert.Equal(7, Scene.Find("walls").transform.childCount);
		Assert.Equal(2, Scene.Find("doors").transform.childCount);
		Assert.NotEmpty(Scene.Find("ceilings").GetComponentsInChildren<Light>());
		Transform models = Scene.Find("models").transform;
		Assert.Equal(2, models.childCount);
		Furniture sofa = models.GetComponentsInChildren<Furniture>().Single(f => f.ItemNo == "a3f0c1d28f0a11e7b62200163e0e72dc");
		// The design gives centimetres with plan y mirrored into scene z.
		Assert.Equal(2f, sofa.transform.position.x, 2);
		Assert.Equal(-2.2f, sofa.transform.position.z, 2);
		Assert.NotNull(sofa.transform.Find("2D").GetComponent<SpriteRenderer>().sprite);
	}

	[Fact]
	public void ADiagonalWallsColliderLiesAlongTheWall()
	{
		// The sample with its first corner moved, so that wall w6 runs from (0, 300) to (100, 0).
		Scene.Load(Program.SampleDesign);
		JsonNode design = JsonNode.Parse(File.ReadAllText(Path.Combine(Program.Server.DataFolder, "designs", Program.SampleDesign + ".json")));
		design["corners"][0]["x"] = 100;
		design["rooms"][0]["points"][0]["x"] = 100;
		Program.Server.Saved[Program.SampleDesign] = DES.Encrypt(design.ToJsonString());
		Assert.True(Program.Run(120, Program.Loaded));
		// A ray from 1 m inside the room, square to the wall, meets its inner face 0.9 m on.
		Vector3 inward = new Vector3(3, 0, -1).normalized;
		RaycastHit hit;
		Assert.True(Physics.Raycast(new Ray(new Vector3(0.25f, 1, -2.25f) + inward, -inward), out hit, 2, LayerMask.GetMask("Wall")));
		Assert.Equal(0.9f, hit.distance, 2);
	}

	[Fact]
	public void UnknownDesignEndsInTheNotFoundTip()
	{
		Scene.Load("00000000000000000000000000000000");
		GameObject window = Scene.Find("Canvas").transform.Find("WarningWindow").gameObject;
		Assert.True(Program.Run(30, () => window.activeSelf));
		Assert.Equal("找不到该设计数据", window.transform.Find("text").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal(0, Scene.Find("floors").transform.childCount);
	}
}
