// Stand-in for a tap on a UI object through Unity's event system (the Unity engine cannot run here).
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static partial class Engine
	{
		// Calls every enabled IPointerClickHandler on the object (a Button invokes onClick, a Toggle flips).
		public static void Click(GameObject go)
		{
			if (!go.activeInHierarchy)
				return;
			PointerEventData eventData = new PointerEventData();
			foreach (Component c in go.components.ToArray())
				if (c is IPointerClickHandler handler && (!(c is Behaviour b) || b.enabled))
					handler.OnPointerClick(eventData);
		}
	}
}
