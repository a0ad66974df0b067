// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween): a tween of fields or properties found by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
	public class Tweener : Playback
	{
		class Prop
		{
			public MemberInfo member;
			public Type type;
			public object value;
			public bool relative;
			public float[] from;
			public float[] to;
			public bool ready;
		}

		internal object target;
		EaseType ease;
		List<Prop> props;

		internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
		{
			this.target = target;
			Setup(duration, parms);
			if (isFrom)
			{
				// A From tween jumps to the given value now and plays back to the current one.
				foreach (Prop p in props)
				{
					p.to = Floats(Get(p));
					p.from = Floats(p.value);
					if (p.relative)
					{
						p.from = Sum(p.to, p.from);
					}
					p.ready = true;
					Set(p, Make(p.type, p.from));
				}
			}
		}

		public void ResetAndChangeParms(TweenType tweenType, float newDuration, TweenParms newParms)
		{
			time = 0;
			killed = started = completed = false;
			Setup(newDuration, newParms);
			HOTween.Add(this);
		}

		void Setup(float d, TweenParms p)
		{
			duration = d;
			delay = p.delay;
			loops = p.loops;
			loopType = p.loopType;
			ease = p.ease;
			onStart = p.onStart;
			onUpdate = p.onUpdate;
			onComplete = p.onComplete;
			messageTarget = p.messageTarget;
			message = p.message;
			messageValue = p.messageValue;
			messageOptions = p.messageOptions;
			props = new List<Prop>();
			for (int i = 0; i < p.names.Count; i++)
			{
				Prop prop = new Prop();
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				PropertyInfo pi = target.GetType().GetProperty(p.names[i], flags);
				FieldInfo fi = target.GetType().GetField(p.names[i], flags);
				prop.member = pi != null ? (MemberInfo)pi : fi;
				if (prop.member == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no field or property " + p.names[i]);
					continue;
				}
				prop.type = pi != null ? pi.PropertyType : fi.FieldType;
				prop.value = p.values[i];
				prop.relative = p.relative[i];
				props.Add(prop);
			}
		}

		// Unity objects compare equal to null once destroyed.
		internal override bool Dead()
		{
			UnityEngine.Object o = target as UnityEngine.Object;
			return (object)o != null && o == null;
		}

		// Start values are taken when the tween starts, after its delay.
		internal override void Startup()
		{
			foreach (Prop p in props)
			{
				if (p.ready)
				{
					continue;
				}
				p.ready = true;
				PlugVector3Path path = p.value as PlugVector3Path;
				if (path != null)
				{
					path.Init((Vector3)Get(p));
					continue;
				}
				p.from = Floats(Get(p));
				p.to = Floats(p.value);
				if (p.relative)
				{
					p.to = Sum(p.from, p.to);
				}
			}
		}

		internal override void Apply(float pos, int loop)
		{
			bool end = pos >= duration;
			float k = end ? 1f : Ease(ease, pos / duration);
			foreach (Prop p in props)
			{
				PlugVector3Path path = p.value as PlugVector3Path;
				if (path != null)
				{
					Set(p, path.At(k));
					continue;
				}
				float[] v = p.to;
				if (!end)
				{
					v = new float[v.Length];
					for (int i = 0; i < v.Length; i++)
					{
						v[i] = p.from[i] + (p.to[i] - p.from[i]) * k;
					}
				}
				Set(p, Make(p.type, v));
			}
		}

		object Get(Prop p)
		{
			PropertyInfo pi = p.member as PropertyInfo;
			return pi != null ? pi.GetValue(target, null) : ((FieldInfo)p.member).GetValue(target);
		}

		void Set(Prop p, object v)
		{
			PropertyInfo pi = p.member as PropertyInfo;
			if (pi != null)
			{
				pi.SetValue(target, v, null);
			}
			else
			{
				((FieldInfo)p.member).SetValue(target, v);
			}
		}

		// Every tweened value is handled as its float components (colours 0..1).
		static float[] Floats(object v)
		{
			if (v is PlugColor32)
			{
				v = ((PlugColor32)v).value;
			}
			if (v is float)
			{
				return new float[] { (float)v };
			}
			if (v is int)
			{
				return new float[] { (int)v };
			}
			if (v is Vector3)
			{
				Vector3 p = (Vector3)v;
				return new float[] { p.x, p.y, p.z };
			}
			if (v is Color32)
			{
				Color32 c = (Color32)v;
				return new float[] { c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f };
			}
			// Any value that is not a float, int, Vector3 or colour fails this cast. HOTween also
			// tweens Vector2, Quaternion, Rect and string values.
			Color k = (Color)v;
			return new float[] { k.r, k.g, k.b, k.a };
		}

		static object Make(Type type, float[] v)
		{
			if (type == typeof(float))
			{
				return v[0];
			}
			if (type == typeof(int))
			{
				return (int)Math.Round(v[0]);
			}
			if (type == typeof(Vector3))
			{
				return new Vector3(v[0], v[1], v[2]);
			}
			if (type == typeof(Color32))
			{
				return new Color32(Byte(v[0]), Byte(v[1]), Byte(v[2]), Byte(v[3]));
			}
			return new Color(v[0], v[1], v[2], v[3]);
		}

		static byte Byte(float f)
		{
			return (byte)Math.Round(Math.Min(Math.Max(f, 0f), 1f) * 255f);
		}

		static float[] Sum(float[] a, float[] b)
		{
			float[] r = new float[a.Length];
			for (int i = 0; i < a.Length; i++)
			{
				r[i] = a[i] + b[i];
			}
			return r;
		}

		static float Ease(EaseType e, float t)
		{
			const float s = 1.70158f;
			const double h = Math.PI / 2;
			switch (e)
			{
				case EaseType.Linear:
					return t;
				case EaseType.EaseInSine:
					return 1f - (float)Math.Cos(t * h);
				case EaseType.EaseOutSine:
					return (float)Math.Sin(t * h);
				case EaseType.EaseInOutSine:
					return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
				case EaseType.EaseInExpo:
					return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
				case EaseType.EaseOutExpo:
					return 1f - (float)Math.Pow(2, -10 * t);
				case EaseType.EaseInBack:
					return t * t * ((s + 1) * t - s);
				case EaseType.EaseOutBack:
					t -= 1;
					return t * t * ((s + 1) * t + s) + 1;
				case EaseType.EaseOutBounce:
					if (t < 1 / 2.75f)
					{
						return 7.5625f * t * t;
					}
					if (t < 2 / 2.75f)
					{
						t -= 1.5f / 2.75f;
						return 7.5625f * t * t + 0.75f;
					}
					if (t < 2.5f / 2.75f)
					{
						t -= 2.25f / 2.75f;
						return 7.5625f * t * t + 0.9375f;
					}
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
			}
			// EaseOutQuad, the default.
			return -t * (t - 2);
		}
	}
}
