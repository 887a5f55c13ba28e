// Stand-in for UnityEngine's UnityEvent and UnityAction (the Unity engine cannot run here).
namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		private UnityAction m_calls;

		public void AddListener(UnityAction call) { m_calls += call; }
		/// <summary>
		/// Unity keeps listeners set in the Inspector (persistent calls) here; this stub has none.
		/// </summary>
		public void RemoveAllListeners() { m_calls = null; }
		public void Invoke() { m_calls?.Invoke(); }
	}

	public abstract class UnityEvent<T0>
	{
		private UnityAction<T0> m_calls;

		public void AddListener(UnityAction<T0> call) { m_calls += call; }
		public void RemoveAllListeners() { m_calls = null; }
		public void Invoke(T0 arg0) { m_calls?.Invoke(arg0); }
	}
}
