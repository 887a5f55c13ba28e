/*
 * Shows one clone of cellTemplate per data item under the template's parent, keeping m_data and
 * m_cells index-aligned. SetDelegate has to come before RefreshView, which calls onCell for each
 * new cell with no null check and routes clicks to onClick. Start makes a ScrollRect at the bottom
 * report the last item through onBottom.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

//列表：每条数据由模板cellTemplate复制出一个cell，放在模板的父节点下
public class UITableView : MonoBehaviour
{
	public GameObject cellTemplate;

	private Action<int, GameObject, object> m_onCell;
	private Action<int, GameObject, object> m_onClick;
	private Action<int, object> m_onBottom;
	private List<object> m_data = new List<object>();
	private List<GameObject> m_cells = new List<GameObject>();

	void Start()
	{
		//滑动到底部时通知onBottom
		ScrollRect scroll = GetComponent<ScrollRect>();
		if (scroll != null)
		{
			scroll.onValueChanged.AddListener((Vector2 position) =>
			{
				// Normalized y is 0 at the bottom, so every scroll event there, not only the
				// first, reaches onBottom.
				if (position.y <= 0)
				{
					ScrollToEnd();
				}
			});
		}
	}

	public void SetDelegate(Action<int, GameObject, object> onCell, Action<int, GameObject, object> onClick, Action<int, object> onBottom)
	{
		m_onCell = onCell;
		m_onClick = onClick;
		m_onBottom = onBottom;
	}

	/// <summary>
	/// Replaces the rows from startIndex on with data; reset replaces every row.
	/// </summary>
	public void RefreshView(List<object> data, bool reset, int startIndex = 0)
	{
		int from = reset ? 0 : startIndex;
		if (reset && GetComponent<ScrollRect>() != null)
		{
			GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
		}
		for (int i = from; i < m_cells.Count; i++)
		{
			Destroy(m_cells[i]);
		}
		// A startIndex above the row count makes this RemoveRange throw.
		m_cells.RemoveRange(from, m_cells.Count - from);
		m_data.RemoveRange(from, m_data.Count - from);
		foreach (object item in data)
		{
			// Captured per item so each click reports its own row: with 3 rows kept, the new items
			// get 3, 4 and so on.
			int index = m_data.Count;
			GameObject cell = Instantiate(cellTemplate, cellTemplate.transform.parent);
			cell.SetActive(true);
			m_data.Add(item);
			m_cells.Add(cell);
			EventTriggerListener.Get(cell).onClick = (GameObject go) => m_onClick(index, go, item);
			m_onCell(index, cell, item);
		}
	}

	//滑动到列表底部
	public void ScrollToEnd()
	{
		if (m_onBottom != null && m_data.Count > 0)
		{
			m_onBottom(m_data.Count - 1, m_data[m_data.Count - 1]);
		}
	}
}
