// Stand-in for UnityEngine's Light and Animation components (the Unity engine cannot run here); nothing is lit or animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum LightType { Point }

	public enum LightShadows { None }

	public class Light : Behaviour
	{
		public LightType type;
		public Color color = new Color(1, 1, 1, 1);
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows;
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class AnimationState
	{
		public float time;
		public float speed = 1f;
		public float normalizedTime;
		public AnimationClip clip = new AnimationClip();
	}

	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				// Any name gets a new state here, while Unity returns null for a clip the
				// component lacks.
				if (!m_states.ContainsKey(name))
					m_states[name] = new AnimationState();
				return m_states[name];
			}
		}

		public bool IsPlaying(string name)
		{
			return false;
		}

		public void Play() { }
	}
}
