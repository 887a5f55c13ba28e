/*
 * Runs work on thread-pool threads and logs any exception, and queues callbacks that the Loom
 * object's Update runs on the main thread. Initialize must have created that object for queued
 * callbacks to run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// 多线程工具：后台线程执行，主线程回调
/// </summary>
public class Loom : MonoBehaviour
{
	private static Loom m_instance;
	private static List<Action> m_actions = new List<Action>();

	public static void Initialize()
	{
		if(!m_instance)
		{
			m_instance = new GameObject("Loom").AddComponent<Loom>();
		}
	}

	public static void MyRunAsync(Action action)
	{
		ThreadPool.QueueUserWorkItem(delegate(object state)
		{
			try
			{
				action();
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
		});
	}

	public static void QueueOnMainThread(Action action)
	{
		lock(m_actions)
		{
			m_actions.Add(action);
		}
	}

	//丢弃所有尚未执行的主线程回调
	public static void StopAllThread()
	{
		lock(m_actions)
		{
			m_actions.Clear();
		}
	}

	void Update()
	{
		List<Action> actions;
		lock(m_actions)
		{
			// The queue is copied and cleared under the lock and then run outside it. Callbacks
			// queued while these run wait for the next frame.
			actions = new List<Action>(m_actions);
			m_actions.Clear();
		}
		foreach(Action action in actions)
		{
			action();
		}
	}
}
