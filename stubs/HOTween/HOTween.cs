// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween): the registry that advances every tween each engine frame.
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInSine,
		EaseOutSine,
		EaseInOutSine,
		EaseOutQuad,
		EaseInExpo,
		EaseOutExpo,
		EaseInBack,
		EaseOutBack,
		EaseOutBounce
	}

	/// <summary>
	/// Only Restart exists here, while HOTween also has the Yoyo and Incremental loop types.
	/// </summary>
	public enum LoopType
	{
		Restart
	}

	public enum PathType
	{
		Linear
	}

	public enum TweenType
	{
		To
	}

	public static class HOTween
	{
		static List<Playback> tweens = new List<Playback>();

		// Runs when the first tween is created, so the frames drive tweens from then on.
		static HOTween()
		{
			Host.AfterUpdate += Update;
			Host.Resetting += () =>
			{
				tweens.ForEach(t => t.Kill());
				tweens.Clear();
			};
		}

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, false));
		}

		public static Tweener To(object target, float duration, string prop, object endValue)
		{
			return To(target, duration, new TweenParms().Prop(prop, endValue));
		}

		public static Tweener To(object target, float duration, string prop, object endValue, bool isRelative, EaseType ease, float delay)
		{
			return To(target, duration, new TweenParms().Prop(prop, endValue, isRelative).Ease(ease).Delay(delay));
		}

		public static Tweener From(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, true));
		}

		/// <summary>
		/// Nothing is returned here, whereas HOTween reports how many tweens were killed.
		/// </summary>
		public static void Kill(object target)
		{
			foreach (Playback t in tweens)
			{
				Tweener tw = t as Tweener;
				if (tw != null && tw.target == target)
				{
					tw.Kill();
				}
			}
		}

		internal static T Add<T>(T t) where T : Playback
		{
			if (!tweens.Contains(t))
			{
				tweens.Add(t);
			}
			return t;
		}

		internal static void Remove(Playback t)
		{
			tweens.Remove(t);
		}

		static void Update()
		{
			float dt = Time.deltaTime;
			foreach (Playback t in tweens.ToArray())
			{
				if (!t.killed && !t.paused)
				{
					t.GoTo(t.time + dt);
				}
			}
			tweens.RemoveAll(t => t.killed || t.completed);
		}
	}
}
