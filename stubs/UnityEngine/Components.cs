// Stand-in for the Unity engine (UnityEngine): renderers, camera, animator, particles, audio, colliders and uGUI bits keep the state they are given and draw or play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		static List<string> layers = new List<string> { "Default" };

		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public Material material = new Material();

		public int sortingLayerID
		{
			get
			{
				if (!layers.Contains(sortingLayerName))
					layers.Add(sortingLayerName);
				return layers.IndexOf(sortingLayerName);
			}
			set { sortingLayerName = layers[value]; }
		}

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		// The sprite's bounds scaled by the world scale around the world position.
		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
					return base.bounds;
				Bounds b = sprite.bounds;
				Vector3 s = transform.lossyScale;
				s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, s));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	// Emits nothing, so nothing is ever alive.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		public bool IsAlive() { return false; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
		// Cameras draw (and EasyTouch picks) from the highest depth down; each sees the layers whose bit is in cullingMask.
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture;
		public Matrix4x4 projectionMatrix = Matrix4x4.identity;

		// The camera of the first active object tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject g in Host.objects)
					if (g.tag == "MainCamera" && g.activeInHierarchy && g.camera != null)
						return g.camera;
				return null;
			}
		}

		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }

		// Orthographic, looking along +z: screen pixels (origin bottom left) to world units.
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * Screen.width / Screen.height;
			return transform.position + new Vector3((p.x / Screen.width - 0.5f) * 2 * w, (p.y / Screen.height - 0.5f) * 2 * h, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * Screen.width / Screen.height;
			Vector3 d = p - transform.position;
			return new Vector3((d.x / (2 * w) + 0.5f) * Screen.width, (d.y / (2 * h) + 0.5f) * Screen.height, d.z);
		}
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}

	public class TextMesh : Component
	{
		public string text;
	}

	public class Collider : Behaviour
	{
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
		public Vector2 offset;

		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
			}
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying;

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		// A one-shot sound is only logged, as look lists the playing ones.
		public void PlayOneShot(AudioClip clip) { Host.Log("  sound once " + clip.name); }
	}

	public class Animator : Behaviour
	{
		Dictionary<object, object> parameters = new Dictionary<object, object>();

		public static int StringToHash(string name) { return name.GetHashCode(); }

		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }

		// No controller runs: every layer stays in its "Default" state, unless the host gives the clip a length and
		// the state it ends in (counted from the first look at the state).
		public float clipLength;
		public string endState;
		float started = -1;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (started < 0)
				started = Time.time;
			return new AnimatorStateInfo { name = endState != null && Time.time - started >= clipLength ? endState : null };
		}
	}

	public struct AnimatorStateInfo
	{
		internal string name;
		public bool IsName(string n) { return name == null ? n == "Default" || n == "Base Layer.Default" : n == name; }
		public int nameHash { get { return Animator.StringToHash(name ?? "Base Layer.Default"); } }
	}

	public class AnimationState
	{
	}
}

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
	}

	public class Text : MonoBehaviour
	{
		public string text;
	}
}

// Imported by src but nothing in it is used; a namespace needs a type to exist in the assembly.
namespace UnityEngine.SocialPlatforms
{
	internal sealed class Unused
	{
	}
}
