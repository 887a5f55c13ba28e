/*
 * Opens and closes popups found by name under "Canvas". An ItemListWindow or ItemDetailWindow
 * component handles its own active and Close calls, and any other window is simply switched on or
 * off. A window counts as open when its name ends in "Window" and it is active itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//弹窗：Canvas下名字以Window结尾的子节点
public static class PopupManager
{
	private static Transform GetWindow(string name)
	{
		return GameObject.Find("Canvas").transform.Find(name);
	}

	public static void ShowWindow(string name, params string[] args)
	{
		Transform window = GetWindow(name);
		ItemListWindow itemList = window.GetComponent<ItemListWindow>();
		ItemDetailWindow itemDetail = window.GetComponent<ItemDetailWindow>();
		if (itemList != null)
		{
			itemList.active(args);
		}
		else if (itemDetail != null)
		{
			itemDetail.active(args);
		}
		else
		{
			window.gameObject.SetActive(true);
		}
	}

	public static void CloseWindow(string name)
	{
		Transform window = GetWindow(name);
		ItemListWindow itemList = window.GetComponent<ItemListWindow>();
		ItemDetailWindow itemDetail = window.GetComponent<ItemDetailWindow>();
		if (itemList != null)
		{
			itemList.Close();
		}
		else if (itemDetail != null)
		{
			itemDetail.Close();
		}
		else
		{
			window.gameObject.SetActive(false);
		}
	}

	public static void CloseAllWindow()
	{
		// GetOpenWindows builds a new list, so closing windows does not change the loop.
		foreach (Transform window in GetOpenWindows())
		{
			CloseWindow(window.name);
		}
	}

	public static bool IsPopupWindowOpen()
	{
		return GetOpenWindows().Count > 0;
	}

	private static List<Transform> GetOpenWindows()
	{
		List<Transform> windows = new List<Transform>();
		Transform canvas = GameObject.Find("Canvas").transform;
		for (int i = 0; i < canvas.childCount; i++)
		{
			Transform child = canvas.GetChild(i);
			if (child.name.EndsWith("Window") && child.gameObject.activeSelf)
			{
				windows.Add(child);
			}
		}
		return windows;
	}

	//触点是否落在界面的按钮等控件上
	public static bool IsTouchUI(Vector2 screenPos)
	{
		// By default GetComponentsInChildren skips inactive objects, so only visible controls
		// count as touched.
		foreach (Selectable selectable in GameObject.Find("Canvas").GetComponentsInChildren<Selectable>())
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(selectable.GetComponent<RectTransform>(), screenPos))
			{
				return true;
			}
		}
		return false;
	}
}
