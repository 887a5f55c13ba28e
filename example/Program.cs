using System;
using System.IO;
using com.cytevio.cy.jz.u3d;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: the stand-in server, the Android host's settings, the scene, then the frame loop.
/// Usage: dotnet run --project example -- [design id] [seconds]
/// </summary>
public static class Program
{
	public const string SampleDesign = "d5a8e1c06d2011e7b62200163e0e72dc";
	public const float FrameTime = 1f / 30;
	public static StandInServer Server;
	static bool finished;

	/// <summary>Starts the server once per process and points the HTTP clients at it.</summary>
	public static void StartServer()
	{
		if (Server != null)
			return;
		Server = new StandInServer();
		StandInServer.SetProxy(Server.Start());
	}

	/// <summary>A fresh scene for the design, with the host's settings.</summary>
	public static void Load(string designId)
	{
		StartServer();
		Engine.Reset();
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		WarningManager.errors.Clear();
		CreateWorld.worldRoomFuncNameDic.Clear();
		string data = Path.Combine(Path.GetTempPath(), "home-design-data");
		Application.persistentDataPath = Path.Combine(data, "persistent");
		Application.streamingAssetsPath = Path.Combine(data, "streaming");
		Directory.CreateDirectory(Application.persistentDataPath);
		finished = false;
		Application.logMessageReceived += (text, trace, type) => finished |= text == "加载完成";
		U3dActivity.DesignId = designId;
		U3dActivity.setStringForKey("token", Environment.GetEnvironmentVariable("DESIGN_TOKEN") ?? "sample-token");
		U3dActivity.setStringForKey("userId", Environment.GetEnvironmentVariable("DESIGN_USER") ?? "1001");
		SceneBuilder.Build();
	}

	public static bool Loaded()
	{
		GameObject world = GameObject.Find("CreateWorld");
		return finished && world && !world.GetComponent<CreateWorld>().downloadProgressSlider.transform.parent.gameObject.activeSelf;
	}

	/// <summary>Runs frames until the condition holds or the seconds have passed.</summary>
	public static bool Run(float seconds, Func<bool> until = null)
	{
		GameObject world = GameObject.Find("CreateWorld");
		Text tip = world ? world.GetComponent<CreateWorld>().ProgressTipLabel : null;
		string shown = tip ? tip.text : null;
		for (float t = 0; t < seconds; t += FrameTime) {
			Engine.Step(FrameTime);
			// A little real time each frame, so that answers from the server can arrive.
			System.Threading.Thread.Sleep(1);
			if (tip && tip.text != shown && tip.text.Length > 0)
				Console.WriteLine("[" + tip.text + "]");
			shown = tip ? tip.text : null;
			if (until != null && until())
				return true;
		}
		return until == null;
	}

	public static int Main(string[] args)
	{
		Load(args.Length > 0 ? args[0] : SampleDesign);
		bool loaded = Run(args.Length > 1 ? float.Parse(args[1]) : 60, Loaded);
		foreach (string layer in new string[] { "floors", "walls", "ceilings", "doors", "models" }) {
			GameObject go = GameObject.Find(layer);
			Console.WriteLine(layer + ": " + (go ? go.transform.childCount : 0));
		}
		Server.Stop();
		return loaded ? 0 : 1;
	}
}
