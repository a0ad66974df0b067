// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween): the chained settings of a tween or sequence.
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		internal List<string> names = new List<string>();
		internal List<object> values = new List<object>();
		internal List<bool> relative = new List<bool>();
		/// <summary>
		/// Tweens that set no ease get EaseOutQuad here. HOTween instead falls back to
		/// HOTween.defEaseType, which is EaseOutExpo unless it is changed.
		/// </summary>
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal TweenDelegate.TweenCallback onStart;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;
		internal GameObject messageTarget;
		internal string message;
		internal object messageValue;
		internal SendMessageOptions messageOptions;

		// The value is a float, int, Vector3, Color, Color32, PlugColor32 or PlugVector3Path.
		public TweenParms Prop(string name, object endValue)
		{
			return Prop(name, endValue, false);
		}

		public TweenParms Prop(string name, object endValue, bool isRelative)
		{
			names.Add(name);
			values.Add(endValue);
			relative.Add(isRelative);
			return this;
		}

		public TweenParms Ease(EaseType easeType)
		{
			ease = easeType;
			return this;
		}

		public TweenParms Delay(float seconds)
		{
			delay = seconds;
			return this;
		}

		// -1 loops forever.
		public TweenParms Loops(int count, LoopType type)
		{
			loops = count;
			loopType = type;
			return this;
		}

		public TweenParms OnStart(TweenDelegate.TweenCallback callback)
		{
			onStart = callback;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback callback)
		{
			onUpdate = callback;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
		{
			onComplete = callback;
			return this;
		}

		// On completion sends the message to the object, as GameObject.SendMessage does.
		public TweenParms OnComplete(GameObject target, string method, object value, SendMessageOptions options)
		{
			messageTarget = target;
			message = method;
			messageValue = value;
			messageOptions = options;
			return this;
		}
	}

	public class SequenceParms
	{
		internal int loops = 1;
		internal LoopType loopType;

		public SequenceParms Loops(int count, LoopType type)
		{
			loops = count;
			loopType = type;
			return this;
		}
	}
}
