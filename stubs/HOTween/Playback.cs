// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween.Core): timing, loops and callbacks shared by tweens and sequences.
using System;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}

	public abstract class Playback
	{
		public int loops = 1;
		public LoopType loopType;
		internal float time;
		internal float duration;
		internal float delay;
		internal bool killed;
		internal bool paused;
		internal bool started;
		internal bool completed;
		internal TweenDelegate.TweenCallback onStart;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;
		internal GameObject messageTarget;
		internal string message;
		internal object messageValue;
		internal SendMessageOptions messageOptions;

		public void Kill()
		{
			killed = true;
		}

		// Moves to t seconds after creation (the delay included); -1 loops never complete.
		internal void GoTo(float t)
		{
			if (killed || completed)
			{
				return;
			}
			if (Dead())
			{
				killed = true;
				return;
			}
			time = t;
			float e = t - delay;
			if (e < 0)
			{
				return;
			}
			if (!started)
			{
				started = true;
				Startup();
				Call(onStart);
			}
			bool done = duration <= 0 || (loops >= 0 && e >= duration * loops);
			if (done)
			{
				Apply(duration, Math.Max(loops - 1, 0));
			}
			else
			{
				Apply(e % duration, (int)(e / duration));
			}
			Call(onUpdate);
			if (done)
			{
				completed = true;
				Call(onComplete);
				if (messageTarget != null)
				{
					Call(() => messageTarget.SendMessage(message, messageValue, messageOptions));
				}
			}
		}

		// Back to the start values, ready to play again.
		internal virtual void Restart()
		{
			time = 0;
			completed = false;
			if (started && !killed)
			{
				Apply(0, 0);
			}
		}

		internal virtual bool Dead()
		{
			return false;
		}

		internal virtual void Startup()
		{
		}

		// pos: seconds into the current loop (pos == duration is the exact end).
		internal abstract void Apply(float pos, int loop);

		internal static void Call(TweenDelegate.TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				// Logged through Debug.LogException and counted like any exception the engine catches.
				Host.Fail(e);
			}
		}
	}
}
