/*
 * Defines the notification types and a single process-wide observer registry. Each type maps to
 * one multicast delegate, and posting an event calls that delegate synchronously, passing the
 * event's string parameters.
 */
using System.Collections.Generic;

public enum NotifyType
{
	ADD_FURNITURE_TO_SCENE,
	CAMERA2DEDIT_HAS_CHANGED,
	CLOSE_MAP_CAMERA,
	CONTROLMODE_CHANGE,
	FOCUS_WORLD_CENTER,
	FURNITURE_IS_DRAG,
	HIDE_UI_LAYER,
	OPEN_MAP_CAMERA,
	SAVE_MANAGER_STEP_INDEX_CHANGE,
	SHOW_UI_FURNITURE_SELECTED_LAYER,
	SHOW_UI_LAYER,
	START_WITH_2D,
	START_WITH_3D,
	UNSELECT_ALL_FURNITURE,
}

public delegate void EventListenerDelegate(NotifyEvent e);

public class NotifyEvent
{
	public NotifyType Type { get; private set; }
	public Dictionary<string, string> Params { get; private set; }
	public object Sender { get; private set; }

	public NotifyEvent(NotifyType type, Dictionary<string, string> param = null, object sender = null)
	{
		Type = type;
		Params = param;
		Sender = sender;
	}
}

//通知中心：同步调用该类型的全部观察者
public class NotifacitionCenter
{
	private static NotifacitionCenter m_instance;

	public static NotifacitionCenter GetInstance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new NotifacitionCenter();
			}
			return m_instance;
		}
	}

	private Dictionary<NotifyType, EventListenerDelegate> m_observers = new Dictionary<NotifyType, EventListenerDelegate>();

	public void RegisterObserver(NotifyType type, EventListenerDelegate listener)
	{
		EventListenerDelegate observers;
		m_observers.TryGetValue(type, out observers);
		// On a miss, TryGetValue leaves observers null, and null plus the listener is the listener
		// alone. Registering the same listener twice makes it run twice.
		m_observers[type] = observers + listener;
	}

	public void RemoveObserver(NotifyType type, EventListenerDelegate listener)
	{
		EventListenerDelegate observers;
		m_observers.TryGetValue(type, out observers);
		// Removing the last listener stores null, which PostNotification checks for before
		// calling.
		m_observers[type] = observers - listener;
	}

	public void PostNotification(NotifyEvent e)
	{
		EventListenerDelegate observers;
		if (m_observers.TryGetValue(e.Type, out observers) && observers != null)
		{
			observers(e);
		}
	}
}
