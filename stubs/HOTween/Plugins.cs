// Stand-in for the HOTween v1 tweening plug-in (Holoville.HOTween.Plugins): the Color32 and Vector3 path plug-ins.
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	// Tweens a colour property towards this value, whether the property is a Color or a Color32.
	public class PlugColor32
	{
		internal object value;

		public PlugColor32(Color32 endValue)
		{
			value = endValue;
		}

		public PlugColor32(Color endValue)
		{
			value = endValue;
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	// Moves along straight lines from the current value through the points, at even speed.
	public class PlugVector3Path
	{
		Vector3[] path;
		bool relative;
		Vector3[] points;
		float[] lengths;

		public PlugVector3Path(Vector3[] path, bool isRelative, PathType pathType)
		{
			this.path = path;
			relative = isRelative;
		}

		internal void Init(Vector3 start)
		{
			points = new Vector3[path.Length + 1];
			lengths = new float[points.Length];
			points[0] = start;
			for (int i = 1; i < points.Length; i++)
			{
				points[i] = relative ? start + path[i - 1] : path[i - 1];
				lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
			}
		}

		internal Vector3 At(float k)
		{
			int last = points.Length - 1;
			float d = k * lengths[last];
			int i = 1;
			while (i < last && d >= lengths[i])
			{
				i++;
			}
			float segment = lengths[i] - lengths[i - 1];
			if (k >= 1)
			{
				return points[last];
			}
			return segment > 0 ? Vector3.Lerp(points[i - 1], points[i], (d - lengths[i - 1]) / segment) : points[i];
		}
	}
}
