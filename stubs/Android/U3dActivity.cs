// Stand-in for the Android host app's activity (the Android app is not here): preferences and settings kept in memory.
using System.Collections.Generic;
using UnityEngine;

namespace com.cytevio.cy.jz.u3d
{
	public class U3dActivity
	{
		public static U3dActivity currentActivity = new U3dActivity();
		// Stub-only settings and record: the design to open, and the actions sent to the host.
		public static string DesignId;
		public static readonly List<string> ButtonActions = new List<string>();
		static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		static U3dActivity()
		{
			Engine.OnReset += () =>
			{
				DesignId = null;
				ButtonActions.Clear();
				strings.Clear();
				ints.Clear();
			};
		}

		public static void setStringForKey(string key, string value)
		{
			strings[key] = value;
		}

		public static string getStringForKey(string key)
		{
			return strings.TryGetValue(key, out string value) ? value : string.Empty;
		}

		public static void setIntForKey(string key, int value)
		{
			ints[key] = value;
		}

		public static int getIntForKey(string key)
		{
			return ints.TryGetValue(key, out int value) ? value : 0;
		}

		public string Android_GetNowDesignID()
		{
			return DesignId;
		}

		public void Android_ButtonAction(string action)
		{
			ButtonActions.Add(action);
		}
	}
}
