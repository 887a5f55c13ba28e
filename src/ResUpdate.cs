/*
 * StartCheckUpdate starts main.lua on the Lua server that the assigned Demo provides.
 */
using UnityEngine;

//启动Lua入口脚本 main.lua（由Demo设定的加载器从 Assets/Resources/script_lua/ 读取）
public class ResUpdate : MonoBehaviour
{
	public Demo demo;

	public void StartCheckUpdate()
	{
		demo.getLuaSvr().start("main.lua");
	}
}
