// Stand-in for DOTween (the tween library is not here): linear tweens advanced once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public class Tweener
	{
		public object id;
		readonly Func<Action<float>> begin;
		readonly float duration;
		Action<float> apply;
		float delay, elapsed;
		bool active = true;

		// begin reads the start value when the tween starts (after its delay) and gives the setter for a progress of 0..1.
		internal Tweener(Func<Action<float>> begin, float duration)
		{
			this.begin = begin;
			this.duration = duration;
			DOTween.Add(this);
		}

		public Tweener SetId(object id)
		{
			this.id = id;
			return this;
		}

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public bool IsActive()
		{
			return active;
		}

		public void Kill()
		{
			active = false;
		}

		internal void Step(float dt)
		{
			delay -= dt;
			if (delay > 0)
				return;
			if (apply == null)
				apply = begin();
			elapsed -= delay;
			delay = 0;
			// Progress is linear in time here, while DOTween eases with OutQuad unless told
			// otherwise.
			float p = elapsed < duration ? elapsed / duration : 1;
			apply(p);
			active = p < 1;
		}
	}

	public static class DOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();
		static bool hooked;

		static DOTween()
		{
			Engine.OnReset += () =>
			{
				tweens.Clear();
				hooked = false;
			};
		}

		internal static void Add(Tweener tween)
		{
			if (!hooked)
				Engine.AddUpdater(Update);
			hooked = true;
			tweens.Add(tween);
		}

		static void Update()
		{
			foreach (Tweener t in tweens.ToArray())
				if (t.IsActive())
					t.Step(Time.deltaTime);
			tweens.RemoveAll(t => !t.IsActive());
		}

		/// <summary>
		/// Takes Func and Action, where DOTween takes its own DOGetter and DOSetter delegate types.
		/// </summary>
		public static Tweener To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
		{
			return new Tweener(() =>
			{
				Vector2 a = getter();
				return p => setter(p < 1 ? a + (endValue - a) * p : endValue);
			}, duration);
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(() =>
			{
				Vector3 a = target.position;
				return p => target.position = p < 1 ? a + (endValue - a) * p : endValue;
			}, duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return new Tweener(() =>
			{
				float a = target.localPosition.x;
				return p =>
				{
					Vector3 v = target.localPosition;
					v.x = p < 1 ? a + (endValue - a) * p : endValue;
					target.localPosition = v;
				};
			}, duration);
		}
	}
}
