/*
 * Queues WarningModel messages in the static errors list, each with two button callbacks and their
 * labels, an optional action and a delay that defaults to -1. WarningManager's Update gives the
 * oldest to window whenever the window's object is inactive, so one warning shows at a time.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void WarningResult(System.Action<bool> action);

public class WarningModel
{
	public string value;
	public WarningResult result;
	public WarningResult result2;
	public System.Action<bool> action;
	public float delay;
	public string result_words;
	public string result2_words;

	public WarningModel(string value, WarningResult result = null, WarningResult result2 = null, float delay = -1f, string result_words = "确定", string result2_words = "取消", System.Action<bool> action = null)
	{
		this.value = value;
		this.result = result;
		this.result2 = result2;
		this.delay = delay;
		this.result_words = result_words;
		this.result2_words = result2_words;
		this.action = action;
	}
}

//依次在提示窗口中显示排队的提示，窗口关闭后再显示下一条
public class WarningManager : MonoBehaviour
{
	public static List<WarningModel> errors = new List<WarningModel>();
	public WarningWindow window;

	void Update()
	{
		if (errors.Count > 0 && !window.gameObject.activeSelf)
		{
			WarningModel model = errors[0];
			// Removed first, so each model is shown once.
			errors.RemoveAt(0);
			window.active(model);
		}
	}
}
