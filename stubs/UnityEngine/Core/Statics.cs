// Stand-in for UnityEngine's Time, Input, Screen, Debug, Application and LayerMask (the Unity engine cannot run here).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		internal static void Reset()
		{
			deltaTime = time = 0;
			frameCount = 0;
		}
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public static class Input
	{
		static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		// Stub-only: the touches of the coming frames, until set again.
		public static void SetTouches(params Touch[] current)
		{
			touches = current;
		}
	}

	public enum ScreenOrientation
	{
		LandscapeLeft = 3
	}

	public static class Screen
	{
		/// <summary>
		/// Settable here and fixed at 1136 by 640, while Unity's width and height are read-only and
		/// report the real display.
		/// </summary>
		public static int width { get; set; } = 1136;
		public static int height { get; set; } = 640;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class Debug
	{
		[ThreadStatic] static bool reporting;

		public static void Log(object message)
		{
			Log(message?.ToString() ?? "Null", LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Log(message?.ToString() ?? "Null", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Log(message?.ToString() ?? "Null", LogType.Error);
		}

		// Like Unity, a message logged by a logMessageReceived handler is not reported again.
		internal static void Log(string message, LogType type)
		{
			Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
			if (reporting)
				return;
			reporting = true;
			try
			{
				Application.Report(message, Environment.StackTrace, type);
			}
			finally
			{
				reporting = false;
			}
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static readonly string dataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStubs");

		public static event LogCallback logMessageReceived;

		static Application()
		{
			Engine.OnReset += () => logMessageReceived = null;
		}

		// Settable here (stub-only) so the start program and tests choose the folders.
		public static string persistentDataPath { get; set; } = Path.Combine(dataRoot, "PersistentData");
		public static string streamingAssetsPath { get; set; } = Path.Combine(dataRoot, "StreamingAssets");
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		internal static void Report(string message, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(message, stackTrace, type);
		}
	}

	public struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "Wall", "2DTopWall", "2DFurniture", "2DBigGround", "BigGround", "DragSmallPerson" };

		public static int NameToLayer(string layerName)
		{
			lock (layers)
			{
				int i = layers.IndexOf(layerName);
				// An unknown name is appended as a new layer here, where Unity returns -1 and has
				// at most 32 layers.
				if (i < 0)
				{
					i = layers.Count;
					layers.Add(layerName);
				}
				return i;
			}
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
				mask |= 1 << NameToLayer(n);
			return mask;
		}
	}

}
