/*
 * Checks the model and texture code away from any scene: the obj importer, the chunked model
 * parser SelfDefinedObjFormatAnalyzer, the texture cache and its pixel packing, face reduction,
 * mesh combining and the DES helpers. The constructor gives each test a running server, a reset
 * engine, empty persistent and streaming folders in a temp folder, an empty texture cache and
 * warning list, and a log list that the tests search. Chunk, Floats and Shorts build model bytes
 * by hand; Grid builds flat meshes of known size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.cytevio.cy.jz.u3d;
using Fenbemex;
using UnityEngine;
using Xunit;

public class ModelsTests
{
	const string Asset = "093dbe6c8f0c11e7850100163e0e72dc";
	readonly List<string> logs = new List<string>();

	public ModelsTests()
	{
		Program.StartServer();
		Engine.Reset();
		// Deleting the folder makes every test start with no model or texture files on disk.
		string dir = Path.Combine(Path.GetTempPath(), "models-tests");
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
		Application.persistentDataPath = dir + "/p";
		Application.streamingAssetsPath = dir + "/s";
		Directory.CreateDirectory(Application.persistentDataPath);
		TextureCache.GetInstance.CleanAllModelTexture2D();
		WarningManager.errors.Clear();
		Application.logMessageReceived += (text, trace, type) => logs.Add(text);
	}

	static byte[] ServerFile(string name)
	{
		return File.ReadAllBytes(Path.Combine(Program.Server.DataFolder, "deco/item", Asset, name));
	}

	static void ModelFile(string name, byte[] bytes)
	{
		string path = Application.persistentDataPath + "/Model/" + Asset + "/" + name;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
	}

	static byte[] Chunk(int id, params byte[][] parts)
	{
		byte[] body = parts.SelectMany(p => p).ToArray();
		// A chunk is a 2-byte id, then a 4-byte length that counts the 6 header bytes, then the
		// body, in BitConverter's byte order. Chunk(99) is just a 6-byte header whose length is 6.
		return BitConverter.GetBytes((short)id).Concat(BitConverter.GetBytes(body.Length + 6)).Concat(body).ToArray();
	}

	static byte[] Floats(params float[] f) { return f.SelectMany(BitConverter.GetBytes).ToArray(); }

	static byte[] Shorts(params int[] s) { return s.SelectMany(i => BitConverter.GetBytes((short)i)).ToArray(); }

	static SelfDefinedObjFormatAnalyzer Parse(string itemNo, byte[] bytes)
	{
		SelfDefinedObjFormatAnalyzer analyzer = new GameObject("model").AddComponent<SelfDefinedObjFormatAnalyzer>();
		analyzer.ParserItem3D(new SelfByteArray(bytes), itemNo, null);
		return analyzer;
	}

	[Fact]
	public void ObjFileBecomesOneChildPerGroup()
	{
		string path = Path.Combine(Application.persistentDataPath, "chair.obj");
		// Five vertices; group seat has a quad and a triangle, group back one triangle. The quad
		// splits into 1-2-3 and 1-3-4 and every corner becomes its own vertex, so seat has indices
		// 0 to 8, with uv 5 from vt 4 and normal 8 from vn 2.
		File.WriteAllText(path, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 0 1\nvn 0 1 0\n" +
			"g seat\nf 1/1/1 2/2/1 3/3/1 4/4/1\nf 1/1/1 3/3/1 5/1/2\ng back\nf 5/4/2 1/1/2 2/2/2\n");
		GameObject chair = ObjFormatAnalyzerFactory.AnalyzeToGameObject(path);
		Assert.Equal("chair", chair.name);
		Assert.Equal(new[] { "seat", "back" }, Enumerable.Range(0, 2).Select(i => chair.transform.GetChild(i).name));
		Mesh seat = chair.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
		Assert.Equal(Enumerable.Range(0, 9), seat.triangles);
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 2, 4 }.Select(i => new Vector3(i == 1 || i == 2 ? 1 : 0, i == 2 || i == 3 ? 1 : 0, i == 4 ? 1 : 0)), seat.vertices);
		Assert.Equal(new Vector2(0, 1), seat.uv[5]);
		Assert.Equal(new Vector3(0, 1, 0), seat.normals[8]);
		Mesh back = chair.transform.GetChild(1).GetComponent<MeshFilter>().mesh;
		Assert.Equal(3, back.vertices.Length);
		Assert.Equal(new Vector3(0, 1, 0), back.normals[0]);
		Assert.NotNull(chair.transform.GetChild(1).GetComponent<MeshRenderer>().material);
		Assert.Null(ObjFormatAnalyzerFactory.AnalyzeToGameObject(Application.persistentDataPath + "/none.obj"));
	}

	[Fact]
	public void SampleModelGetsColouredAndDownloadedTexturedParts()
	{
		// Maps the item number to Asset; without a mapping, as with item5 below, no texture is
		// found and a warning is recorded.
		U3dActivity.setStringForKey("item1", Asset);
		SelfDefinedObjFormatAnalyzer analyzer = Parse("item1", ServerFile("item.hljm"));
		Assert.Equal(new[] { "maps/wood.jpg" }, analyzer.GetMapUrls());
		List<MeshAndMaterial> mams = analyzer.GetResult();
		// Two parts of 20 and 4 vertices, with 12 triangles together; GetOBJ merges them into one
		// group of 24 vertices, the second part starting at index 20.
		Assert.Equal(new[] { 20, 4 }, mams.Select(m => m.vertexs.Length));
		GameObject frame = analyzer.GenerateGameObject(mams[0]), wood = analyzer.GenerateGameObject(mams[1]);
		Assert.Equal(12, frame.GetComponent<MeshFilter>().mesh.triangles.Length / 3 + wood.GetComponent<MeshFilter>().mesh.triangles.Length / 3);
		ObjFormatAnalyzer obj = new ObjFormatAnalyzer();
		obj.Analyze(analyzer.GetOBJ());
		Assert.Equal((24, 12), (obj.GroupList[0].VertexArr.Count, obj.GroupList[0].FaceArr.Length));
		Assert.Equal(mams[1].vertexs[0].x, obj.GroupList[0].VertexArr[20].X);
		// The texture is downloaded in the background; the wait ends at the log of its
		// replacement.
		Assert.True(Program.Run(30, () => logs.Any(l => l.StartsWith("替换纹理:"))), string.Join("\n", logs));
		Material frameMat = frame.GetComponent<MeshRenderer>().material, woodMat = wood.GetComponent<MeshRenderer>().material;
		Assert.Equal(new Color(0x8b / 255f, 0x5a / 255f, 0x2b / 255f, 1), frameMat.color);
		Assert.Equal("Standard", frameMat.shader.name);
		Texture2D tex = (Texture2D)woodMat.mainTexture;
		// A downloaded texture ends up as RGB565, as does one read from the Model folder, while
		// one built from given bytes stays RGB24.
		Assert.Equal(TextureFormat.RGB565, tex.format);
		Assert.Equal(ServerFile("maps/wood.jpg"), File.ReadAllBytes(Application.persistentDataPath + "/Model/" + Asset + "/maps/wood.jpg"));
	}

	[Fact]
	public void ModelChunksGiveSummedNormalsZeroedBadFacesAndMaterials()
	{
		// One object chunk: material name glass, four corners, four uvs, an unknown chunk 99 that
		// is logged and skipped, indices whose last face points at vertex 9 of 4, and three stray
		// bytes.
		byte[] square = Chunk(1, Chunk(14, "glass"u8.ToArray()), Chunk(11, Floats(0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0)),
			Chunk(12, Floats(0, 0, 1, 0, 1, 1, 0, 1)), Chunk(99), Chunk(13, Shorts(0, 1, 2, 0, 2, 3, 0, 1, 9)), new byte[3]);
		// A material chunk named glass with colour 0xff00 and transparency 0.5, which give the
		// green, half-transparent colour and the Transparent/Diffuse shader below.
		byte[] glass = Chunk(2, Chunk(24, "glass"u8.ToArray()), Chunk(21, BitConverter.GetBytes(0xff00)), Chunk(23, Floats(0.5f)));
		// 65536 vertices, more than the 65535 the log names, so this chunk is logged and dropped;
		// of the four object chunks three come back, the last keeping all 40000 vertices.
		byte[] huge = Chunk(1, Chunk(11, new byte[65536 * 12]), Chunk(13, Shorts(0, 1, 2)));
		byte[] plain = Chunk(1, Chunk(14, "none"u8.ToArray()), Chunk(11, Floats(0, 0, 0, 1, 0, 0, 0, 1, 0)), Chunk(13, Shorts(0, 1, 2)));
		byte[] big = Chunk(1, Chunk(11, new byte[40000 * 12]), Chunk(13, Shorts(0, 1, 39999)));
		SelfDefinedObjFormatAnalyzer analyzer = Parse("item2", square.Concat(glass).Concat(huge).Concat(plain).Concat(big).ToArray());
		List<MeshAndMaterial> mams = analyzer.GetResult();
		Assert.Equal(3, mams.Count);
		Assert.Equal(new[] { 0, 1, 39999 }, mams[2].triangles);
		Assert.Contains("未识别的chunk id：99", logs);
		Assert.Contains("BUG:模型顶点数超过65535", logs);
		// The face pointing past the last vertex becomes 0, 0, 0. Vertices 0 and 2 lie in both
		// good triangles, so their summed normals have z 2, and the others 1.
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 0, 0 }, mams[0].triangles);
		Assert.Equal(new[] { 2f, 1, 2, 1 }, mams[0].normals.Select(n => (float)Math.Round(n.z, 4)));
		Assert.Equal(new Vector2(1, 1), mams[0].uvs[2]);
		Material glassMat = analyzer.GenerateGameObject(mams[0]).GetComponent<MeshRenderer>().material;
		Assert.Equal("Transparent/Diffuse", glassMat.shader.name);
		Assert.Equal(new Color(0, 1, 0, 0.5f), glassMat.color);
		// A part whose material name matches no material chunk gets plain grey.
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f), analyzer.GenerateGameObject(mams[1]).GetComponent<MeshRenderer>().material.color);
		string info = analyzer.GeDebugInfo("http://maps/");
		Assert.Contains("物体：0\n\t顶点个数：4\n\t三角形个数：3\n\t材质：glass", info);
		Assert.Contains("材质：glass\n\t颜色：0x00ff00\n\t透明度：0.5", info);
	}

	[Fact]
	public void ModelTextureComesFromGivenBytesOrTheCacheOrWarnsWithoutAssetNo()
	{
		byte[] model = ServerFile("item.hljm");
		SelfDefinedObjFormatAnalyzer given = Parse("item3", model);
		U3dActivity.setStringForKey("item3", Asset);
		given.SetTextures(new List<string> { "maps/wood.jpg" }, new List<byte[]> { ServerFile("maps/wood.jpg") });
		Texture fromBytes = given.GenerateGameObject(given.GetResult()[1]).GetComponent<MeshRenderer>().material.mainTexture;
		Assert.Equal(TextureFormat.RGB24, ((Texture2D)fromBytes).format);
		U3dActivity.setStringForKey("item4", Asset);
		ModelFile("maps/wood.jpg", ServerFile("maps/wood.jpg"));
		SelfDefinedObjFormatAnalyzer cached = Parse("item4", model);
		Texture fromFile = cached.GenerateGameObject(cached.GetResult()[1]).GetComponent<MeshRenderer>().material.mainTexture;
		Assert.Equal(TextureFormat.RGB565, ((Texture2D)fromFile).format);
		SelfDefinedObjFormatAnalyzer unknown = Parse("item5", model);
		Assert.Null(unknown.GenerateGameObject(unknown.GetResult()[1]).GetComponent<MeshRenderer>().material.mainTexture);
		Assert.Equal("找不到AssetNo！", WarningManager.errors.Single().value);
	}

	[Fact]
	public void TexturesPreferPkmAndPvrAndAreCachedAndCleaned()
	{
		// A .pkm file beside the requested .jpg is used instead, giving an 8 × 4 ETC texture with
		// 16 bytes of data; asking for the .pkm name returns the same cached object.
		ModelFile("maps/a.pkm", new byte[] { 0x50, 0x4B, 0x4D, 0x20, 0x31, 0x30, 0, 0, 0, 8, 0, 4, 0, 8, 0, 4 }.Concat(new byte[16]).ToArray());
		Texture2D etc = TextureCache.GetInstance.GetModelTexture2D(Asset, "maps/a.jpg");
		Assert.Equal((TextureFormat.ETC_RGB4, 8, 4, 16), (etc.format, etc.width, etc.height, etc.GetRawTextureData().Length));
		Assert.Same(etc, TextureCache.GetInstance.GetModelTexture2D(Asset, "maps/a.pkm"));
		byte[] pvr = BitConverter.GetBytes(3).Concat(BitConverter.GetBytes(16)).Concat(BitConverter.GetBytes(8)).Concat(new byte[40 + 32]).ToArray();
		// A .pvr.ccz file is 16 bytes followed by a zlib stream; FindPvrTexture finds it for b.jpg
		// but not for b.png.
		ModelFile("maps/b.pvr.ccz", new byte[16].Concat(Ionic.Zlib.ZlibStream.CompressBuffer(pvr)).ToArray());
		Texture2D pvrtc = TextureCache.GetInstance.FindPvrTexture(Asset, "maps/b.jpg");
		Assert.Equal((TextureFormat.PVRTC_RGB2, 16, 8, 32), (pvrtc.format, pvrtc.width, pvrtc.height, pvrtc.GetRawTextureData().Length));
		Assert.Null(TextureCache.GetInstance.FindPvrTexture(Asset, "maps/b.png"));
		byte[] png = ServerFile("top.png");
		// The same name and bytes under another asset number give back the same object.
		Texture2D byMd5 = TextureCache.GetInstance.GetModelTexture2D("other", "top.png", png);
		Assert.Equal(TextureFormat.RGBA32, byMd5.format);
		Assert.Same(byMd5, TextureCache.GetInstance.GetModelTexture2D(Asset, "top.png", png));
		U3dActivity.setStringForKey("item6", Asset);
		// Cleaning item6, mapped to Asset, destroys that asset's textures but not the one first
		// stored under "other"; a step lets destruction take effect, and a destroyed object tests
		// false.
		TextureCache.GetInstance.CleanModelTexture2D("item6");
		Engine.Step(0.01f);
		Assert.False(etc || pvrtc);
		Assert.True(byMd5);
		TextureCache.GetInstance.CleanAllModelTexture2D();
		Engine.Step(0.01f);
		Assert.False(byMd5);
		Assert.NotSame(byMd5, TextureCache.GetInstance.GetModelTexture2D("other", "top.png", png));
	}

	[Fact]
	public void DitherAndPackingRules()
	{
		Texture2D rgb = new Texture2D(3, 2, TextureFormat.RGB24, false);
		// Three identical (3, 3, 3) pixels pack to different values by position, so the conversion
		// dithers; white and black map to all ones and to zero.
		rgb.LoadRawTextureData(new byte[] { 3, 3, 3, 3, 3, 3, 255, 255, 255, 1, 2, 5, 3, 3, 3, 0, 0, 0 });
		ushort[] packed = Enumerable.Range(0, 6).Select(i => BitConverter.ToUInt16(TextureCache.ConvertRGB888ToRGB565(rgb), i * 2)).ToArray();
		Assert.Equal(new ushort[] { 0x0021, 0x0820, 0xFFFF, 0x0821, 0x0021, 0x0000 }, packed);
		Texture2D rgba = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		rgba.LoadRawTextureData(new byte[] { 0xAB, 0xCD, 0xEF, 0x12 });
		Assert.Equal(new byte[] { 0xE1, 0xAC }, TextureCache.ConvertRGBA8888ToRGBA4444(rgba));
	}

	[Fact]
	public void FaceReductionLowersBigMeshesAndCombiningKeepsSubmeshes()
	{
		GameObject grid = new GameObject("grid");
		grid.AddComponent<MeshFilter>().mesh = Grid(30);
		MeshFaceReduceCalculation reduce = grid.AddComponent<MeshFaceReduceCalculation>();
		// Half on the slider takes the 30 × 30 grid from 900 to 600 vertices; moving the slider to
		// 0 replaces the mesh, and the reduced one is destroyed after a step.
		reduce.OnSliderValueChange(0.5f);
		Mesh first = grid.GetComponent<MeshFilter>().mesh;
		Assert.Equal(600, first.vertices.Length);
		Assert.Contains("模型顶点数(900)降为(600)", logs);
		reduce.OnSliderValueChange(0f);
		Engine.Step(0.01f);
		Assert.False(first);
		Assert.True(grid.GetComponent<MeshFilter>().mesh);
		Mesh small = Grid(20);
		// A 400-vertex grid comes back as the same object, while a 625-vertex one without uvs is
		// still reduced to 600.
		Assert.Same(small, reduce.ReduceFaceCalculation(small));
		Mesh bare = Grid(25);
		bare.uv = new Vector2[0];
		Assert.Equal(600, reduce.ReduceFaceCalculation(bare).vertices.Length);

		GameObject parent = new GameObject("parent", typeof(MeshFilter), typeof(MeshRenderer), typeof(CombineMeshFunction));
		for (int i = 0; i < 2; i++) {
			GameObject part = new GameObject("part", typeof(MeshFilter), typeof(MeshRenderer));
			part.transform.parent = parent.transform;
			part.transform.position = new Vector3(10 * i, 0, 0);
			part.GetComponent<MeshFilter>().mesh = Grid(2 + i);
			part.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
		}
		Engine.Step(0.01f);
		Mesh merged = parent.GetComponent<MeshFilter>().mesh;
		// Children Grid(2) and Grid(3) bring 4 + 9 = 13 vertices and 6 and 24 indices, while the
		// first submesh is empty. The last vertex is Grid(3)'s (2, 2) moved 10 along x with its
		// child, giving (12, 2, 0), and the children are switched off.
		Assert.Equal(3, merged.subMeshCount);
		Assert.Equal(new[] { 0, 6, 24 }, Enumerable.Range(0, 3).Select(i => merged.GetTriangles(i).Length));
		Assert.Equal(13, merged.vertices.Length);
		Assert.Equal(new Vector3(12, 2, 0), merged.vertices[12]);
		Assert.True(parent.activeSelf);
		Assert.False(parent.transform.GetChild(0).gameObject.activeSelf);

		// Away from the origin and scaled, the merged mesh is in the object's own space.
		GameObject moved = new GameObject("moved", typeof(MeshFilter), typeof(MeshRenderer), typeof(CombineMeshFunction));
		GameObject only = new GameObject("part", typeof(MeshFilter), typeof(MeshRenderer));
		only.transform.parent = moved.transform;
		only.GetComponent<MeshFilter>().mesh = Grid(2);
		moved.transform.position = new Vector3(5, 0, 0);
		moved.transform.localScale = new Vector3(2, 2, 2);
		Engine.Step(0.01f);
		// The child sits at the parent's origin, so Grid(2)'s vertex 3 at (1, 1, 0) stays there
		// despite the parent's move to x 5 and scale 2.
		Assert.Equal(new Vector3(1, 1, 0), moved.GetComponent<MeshFilter>().mesh.vertices[3]);
	}

	static Mesh Grid(int n)
	{
		// An n × n grid of vertices one unit apart, with matching uvs and two triangles per
		// square: Grid(3) has 9 vertices and 8 triangles, that is 24 indices.
		List<int> tris = new List<int>();
		for (int y = 0; y < n - 1; y++)
			for (int x = 0; x < n - 1; x++)
				tris.AddRange(new[] { y * n + x, (y + 1) * n + x, y * n + x + 1, y * n + x + 1, (y + 1) * n + x, (y + 1) * n + x + 1 });
		return new Mesh {
			vertices = Enumerable.Range(0, n * n).Select(i => new Vector3(i % n, i / n, 0)).ToArray(),
			uv = Enumerable.Range(0, n * n).Select(i => new Vector2(i % n, i / n)).ToArray(),
			triangles = tris.ToArray()
		};
	}

	[Fact]
	public void DesRoundTripMd5UuidAndUnicodeCheck()
	{
		string json = "{\"name\":\"客厅 sofa\",\"n\":1}";
		string secret = DES.Encrypt(json);
		Assert.NotEqual(json, secret);
		// Encrypt must change the text and Decrypt must restore it, Chinese included.
		Assert.Equal(json, DES.Decrypt(secret));
		Assert.Equal("900150983CD24FB0D6963F7D28E17F72", DES.GetMD5("abc"));
		string uuid = DES.GenerateUUID();
		// Two calls must give different 32-character lower-case hex ids.
		Assert.Matches("^[0-9a-f]{32}$", uuid);
		Assert.NotEqual(uuid, DES.GenerateUUID());
		// True for Chinese text, false for plain ASCII and for the empty string.
		Assert.True(DES.CheckExistUnicode("客厅"));
		Assert.False(DES.CheckExistUnicode("sofa"));
		Assert.False(DES.CheckExistUnicode(""));
	}
}
