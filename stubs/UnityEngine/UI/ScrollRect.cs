// Stand-in for Unity UI's ScrollRect (the Unity engine cannot run here): the scroll position that a drag sets, told through onValueChanged; nothing is laid out.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		// (0, 1) is the content's top, (0, 0) its bottom.
		private Vector2 m_normalizedPosition = new Vector2(0, 1);

		public ScrollRectEvent onValueChanged { get; } = new ScrollRectEvent();

		public float verticalNormalizedPosition
		{
			get { return m_normalizedPosition.y; }
			set
			{
				if (value == m_normalizedPosition.y)
					return;
				m_normalizedPosition.y = value;
				onValueChanged.Invoke(m_normalizedPosition);
			}
		}
	}
}
