// Stand-in for the EasyTouch plug-in: turns the touches the host feeds in into gesture events, raised each frame before Update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;
	public Vector2 startPosition;
	public Vector2 deltaPosition;

	public GameObject GetCurrentPickedObject()
	{
		return EasyTouch.Pick(position);
	}
}

public class EasyTouch
{
	public delegate void GestureHandler(Gesture gesture);

	public static event GestureHandler On_TouchStart;
	public static event GestureHandler On_TouchDown;
	public static event GestureHandler On_TouchUp;
	public static event GestureHandler On_DragStart;
	public static event GestureHandler On_Drag;
	public static event GestureHandler On_DragEnd;
	public static event GestureHandler On_SwipeStart;
	public static event GestureHandler On_Swipe;
	public static event GestureHandler On_SwipeEnd;

	public static EasyTouch instance = new EasyTouch();

	// Pixels a finger must move from its start before a drag or swipe begins.
	const float threshold = 5f;

	class Finger
	{
		public Gesture gesture;
		public Vector2 last;
		public bool moving;
		// Drag when the touch began on a pickable object, swipe when it began on nothing.
		public bool drag;
	}

	class Feed
	{
		public int finger;
		public Vector2 position;
		public bool down;
	}

	static bool enabled = true;
	static Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();
	static List<Feed> queue = new List<Feed>();

	static EasyTouch()
	{
		Host.BeforeUpdate += Frame;
		// Reset destroys every object, so the handlers go too.
		Host.Resetting += () =>
		{
			enabled = true;
			fingers.Clear();
			queue.Clear();
			On_TouchStart = On_TouchDown = On_TouchUp = On_DragStart = On_Drag = On_DragEnd = On_SwipeStart = On_Swipe = On_SwipeEnd = null;
		};
	}

	// While disabled, touches are still tracked but no event is raised.
	public static void SetEnabled(bool enable)
	{
		enabled = enable;
	}

	// Host side: the finger touches (down) or lifts (!down) at the screen position, in pixels from the
	// bottom left; a finger already down moves there. Delivered from the next frame on, one change per
	// finger per frame, so a tap's down and up fall in different frames.
	public static void FeedTouch(int finger, Vector2 screenPosition, bool down)
	{
		queue.Add(new Feed { finger = finger, position = screenPosition, down = down });
	}

	public static void FeedMove(int finger, Vector2 screenPosition)
	{
		FeedTouch(finger, screenPosition, true);
	}

	public static void FeedUp(int finger, Vector2 screenPosition)
	{
		FeedTouch(finger, screenPosition, false);
	}

	public static GameObject GetCurrentPickedObject(int finger)
	{
		Finger f;
		return fingers.TryGetValue(finger, out f) ? Pick(f.gesture.position) : null;
	}

	// The active object whose enabled BoxCollider2D or BoxCollider (size, offset or centre, world scale)
	// holds the point, tried through each enabled camera from the highest depth down on the objects whose
	// layer is in its culling mask; the first camera that hits wins. Of several hits, the nearest to the
	// camera wins: the camera looks along +z, so that is the smallest z, which a ray from it would meet
	// first; on equal z the one created last.
	internal static GameObject Pick(Vector2 screenPosition)
	{
		IEnumerable<Camera> cameras = Host.objects.Where(g => g.activeInHierarchy && g.camera != null && g.camera.enabled).Select(g => g.camera);
		foreach (Camera camera in cameras.OrderByDescending(c => c.depth))
		{
			Vector3 world = camera.ScreenToWorldPoint(screenPosition);
			GameObject best = null;
			foreach (GameObject g in Host.objects)
			{
				if (!g.activeInHierarchy || (camera.cullingMask & 1 << g.layer) == 0 || (best != null && g.transform.position.z > best.transform.position.z))
				{
					continue;
				}
				Vector3 p = g.transform.InverseTransformPoint(world);
				foreach (Component c in g.components)
				{
					BoxCollider2D b2 = c as BoxCollider2D;
					BoxCollider b3 = c as BoxCollider;
					if ((b2 != null && b2.enabled && Inside(p, b2.offset, b2.size)) || (b3 != null && b3.enabled && Inside(p, b3.center, b3.size)))
					{
						best = g;
					}
				}
			}
			if (best != null)
			{
				return best;
			}
		}
		return null;
	}

	static bool Inside(Vector3 p, Vector2 center, Vector2 size)
	{
		return Math.Abs(p.x - center.x) <= size.x / 2 && Math.Abs(p.y - center.y) <= size.y / 2;
	}

	static void Frame()
	{
		List<int> changed = new List<int>();
		List<Finger> started = new List<Finger>();
		foreach (Feed feed in queue.ToArray())
		{
			if (changed.Contains(feed.finger))
			{
				continue;
			}
			changed.Add(feed.finger);
			queue.Remove(feed);
			Finger f;
			if (fingers.TryGetValue(feed.finger, out f))
			{
				f.gesture.position = feed.position;
				if (!feed.down)
				{
					fingers.Remove(feed.finger);
					Track(f);
					Raise(On_TouchUp, f.gesture);
					if (f.moving)
					{
						Raise(f.drag ? On_DragEnd : On_SwipeEnd, f.gesture);
					}
				}
			}
			else if (feed.down)
			{
				f = new Finger { last = feed.position, drag = Pick(feed.position) != null };
				f.gesture = new Gesture { fingerIndex = feed.finger, position = feed.position, startPosition = feed.position };
				fingers[feed.finger] = f;
				started.Add(f);
				Raise(On_TouchStart, f.gesture);
			}
		}
		// Fingers held from an earlier frame: touch down each frame, then drag or swipe once they move.
		foreach (Finger f in new List<Finger>(fingers.Values))
		{
			if (started.Contains(f))
			{
				continue;
			}
			Track(f);
			Raise(On_TouchDown, f.gesture);
			if (!f.moving && (f.gesture.position - f.gesture.startPosition).magnitude > threshold)
			{
				f.moving = true;
				Raise(f.drag ? On_DragStart : On_SwipeStart, f.gesture);
			}
			if (f.moving && f.gesture.deltaPosition != Vector2.zero)
			{
				Raise(f.drag ? On_Drag : On_Swipe, f.gesture);
			}
		}
	}

	static void Track(Finger f)
	{
		f.gesture.deltaPosition = f.gesture.position - f.last;
		f.last = f.gesture.position;
	}

	static void Raise(GestureHandler handler, Gesture gesture)
	{
		if (enabled && handler != null)
		{
			try
			{
				handler(gesture);
			}
			catch (Exception e)
			{
				Host.Fail(e);
			}
		}
	}
}
