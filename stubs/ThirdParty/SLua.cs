// Stand-in for SLua's LuaSvr and LuaState (the Lua binding is not here; MoonSharp runs the scripts).
using System;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;

namespace SLua
{
	public enum LuaSvrFlag
	{
		LSF_BASIC
	}

	public delegate byte[] LuaLoaderDelegate(string fn);

	public class LuaState
	{
		// The state created last is the current one.
		public static LuaState main;
		public LuaLoaderDelegate loaderDelegate;
		internal readonly Script script = new Script();

		static LuaState()
		{
			Engine.OnReset += () => main = null;
		}

		public LuaState()
		{
			script.Options.DebugPrint = s => Debug.Log(s);
			main = this;
		}
	}

	public class LuaSvr
	{
		public void init(Action<int> tick, Action complete, LuaSvrFlag flag)
		{
			tick(100);
			complete();
		}

		// Stub-only: loads the script through the current state's loader, runs it and gives its result.
		public object start(string main)
		{
			LuaState state = LuaState.main;
			return state.script.DoString(Encoding.UTF8.GetString(state.loaderDelegate(main)), null, main).ToObject();
		}
	}
}
