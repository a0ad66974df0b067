// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween): tweens, pauses and callbacks played one after another.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class Sequence : Playback
	{
		class Item
		{
			public float start;
			public Tweener tween;
			public TweenDelegate.TweenCallback callback;
			public bool fired;
		}

		List<Item> items = new List<Item>();
		int loop;

		public Sequence()
		{
		}

		public Sequence(SequenceParms parms)
		{
			loops = parms.loops;
			loopType = parms.loopType;
		}

		// The sequence takes the tween over from the registry and plays it in turn.
		public void Append(Tweener tween)
		{
			HOTween.Remove(tween);
			items.Add(new Item { start = duration, tween = tween });
			duration += tween.delay + tween.duration * tween.loops;
		}

		public void AppendInterval(float seconds)
		{
			duration += seconds;
		}

		public void AppendCallback(TweenDelegate.TweenCallback callback)
		{
			items.Add(new Item { start = duration, callback = callback });
		}

		public void Play()
		{
			paused = false;
			HOTween.Add(this);
		}

		// Back to the start, paused until Play.
		public void Rewind()
		{
			Restart();
			paused = true;
		}

		internal override void Restart()
		{
			time = 0;
			completed = false;
			loop = 0;
			Reset();
		}

		void Reset()
		{
			// Latest first, so tweens sharing a property end on the first one's start value.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				items[i].fired = false;
				if (items[i].tween != null)
				{
					items[i].tween.Restart();
				}
			}
		}

		// Stops once every tween in it has lost its target.
		internal override bool Dead()
		{
			return items.Exists(i => i.tween != null) && items.TrueForAll(i => i.tween == null || i.tween.killed);
		}

		internal override void Apply(float pos, int newLoop)
		{
			if (newLoop != loop)
			{
				Drive(duration);
				Reset();
				loop = newLoop;
			}
			Drive(pos);
		}

		void Drive(float pos)
		{
			foreach (Item i in items)
			{
				if (pos < i.start)
				{
					continue;
				}
				if (i.tween != null)
				{
					i.tween.GoTo(pos - i.start);
				}
				else if (!i.fired)
				{
					i.fired = true;
					Call(i.callback);
				}
			}
		}
	}
}
