// Stand-in for UnityEngine.EventSystems' click interface (the Unity engine cannot run here).
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
