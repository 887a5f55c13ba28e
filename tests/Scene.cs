using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: the start's scene with a design loaded, and the logged exceptions.</summary>
public static class Scene
{
	public static readonly List<string> Logs = new List<string>();

	public static void Load(string designId)
	{
		Program.Load(designId);
		Program.Server.Saved.Clear();
		Logs.Clear();
		Application.logMessageReceived += (text, trace, type) => Logs.Add(type == LogType.Exception ? "Exception: " + text : text);
	}

	/// <summary>The sample design, built and with its loading bar closed.</summary>
	public static void LoadSample()
	{
		Load(Program.SampleDesign);
		Assert.True(Program.Run(120, Program.Loaded), "the sample design did not finish loading");
		Step(1);
	}

	public static void Step(float seconds)
	{
		Program.Run(seconds);
	}

	public static void NoExceptions()
	{
		Assert.DoesNotContain(Logs, l => l.StartsWith("Exception: "));
	}

	public static GameObject Find(string path)
	{
		return GameObject.Find(path);
	}
}
