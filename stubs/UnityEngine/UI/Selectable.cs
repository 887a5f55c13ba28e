// Stand-in for UnityEngine's UI controls: Selectable, Button, Toggle, Slider and InputField (the Unity engine cannot run here).
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (interactable)
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool m_isOn;

		public ToggleEvent onValueChanged { get; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				if (m_isOn == value)
					return;
				m_isOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (interactable)
				isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		private float m_value;

		public float value
		{
			get { return m_value; }
			// This stub clamps to 0..1 and raises no event; Unity's Slider clamps to
			// minValue..maxValue and invokes onValueChanged.
			set { m_value = Mathf.Clamp01(value); }
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
	}
}
