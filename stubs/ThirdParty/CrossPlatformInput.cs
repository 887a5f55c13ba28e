// Stand-in for Unity Standard Assets' CrossPlatformInputManager (the asset package is not here).
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
	public static class CrossPlatformInputManager
	{
		static readonly Dictionary<string, VirtualAxis> axes = new Dictionary<string, VirtualAxis>();

		static CrossPlatformInputManager()
		{
			Engine.OnReset += axes.Clear;
		}

		public class VirtualAxis
		{
			public readonly string name;
			float value;

			public VirtualAxis(string name)
			{
				this.name = name;
			}

			public float GetValue { get { return value; } }

			public void Update(float value)
			{
				this.value = value;
			}

			public void Remove()
			{
				axes.Remove(name);
			}
		}

		public static void RegisterVirtualAxis(VirtualAxis axis)
		{
			// A repeated name replaces the axis here, while Standard Assets logs an error and
			// keeps the first.
			axes[axis.name] = axis;
		}

		public static float GetAxis(string name)
		{
			return axes.TryGetValue(name, out VirtualAxis axis) ? axis.GetValue : 0;
		}
	}
}
