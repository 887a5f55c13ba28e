/*
 * Starts the Lua runtime for the scene: Start creates the server and a state with a disk-backed
 * script loader, and when init reports completion, control passes to the update check on the
 * canvas button.
 */
using UnityEngine;
using System;
using SLua;
using System.IO;


public sealed class Demo : MonoBehaviour 
{
	private LuaSvr _l;
	private LuaState _ls;
	private int _progress;
	public Demo()
	{
	}
	public LuaSvr getLuaSvr()
	{
		return _l;
	}
	public LuaState getLuaState()
	{
		return _ls;
	}

	void Start () 
	{
        Application.logMessageReceived += log;
        _l = new LuaSvr();
		_ls = new LuaState();
		// Resolves each requested name against Assets/Resources/script_lua under the working
		// directory and logs the full path before reading the bytes.
		_ls.loaderDelegate = (String fn)=>{
			String a = Directory.GetCurrentDirectory()+"/Assets/Resources/script_lua/"+fn;
			Debug.Log(a);
			return File.ReadAllBytes(a); };

		_l.init(tick, complete, LuaSvrFlag.LSF_BASIC);
	}

	void OnDestroy()
	{
		Application.logMessageReceived -= log;
	}

	void log(string cond, string trace, LogType lt) {
		UnityEngine.Debug.Log(cond);
	}

	void tick(int p)
	{
		_progress = p;
	}

	void complete()
	{
		UnityEngine.GameObject.Find("Canvas/Button").GetComponent<ResUpdate>().StartCheckUpdate();
	}
}
