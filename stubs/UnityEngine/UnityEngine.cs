// A plain stand-in for the Unity engine: only the members that the scripts in src/ call, and the
// frame loop that runs them (Engine, for the host). No rendering, no physics simulation beyond a push
// moving a body for one step, no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661

namespace UnityEngine
{
	/// <summary>The host's side: the live objects, their coroutines and due Destroys, and the frame loop.</summary>
	public static class Engine
	{
		internal static List<GameObject> live = new List<GameObject>();
		private static List<Routine> routines = new List<Routine>();
		private static Dictionary<GameObject, double> dueDestroys = new Dictionary<GameObject, double>();
		public static double time { get; private set; }

		private class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public double wake;
		}

		/// <summary>Clears the stage, as loading a new scene does.</summary>
		public static void Reset()
		{
			live.Clear();
			routines.Clear();
			dueDestroys.Clear();
			time = 0;
		}

		/// <summary>Takes an object and its children off the stage: a prefab, which never runs.</summary>
		public static void MakePrefab(GameObject prefab)
		{
			live.Remove(prefab);
			foreach (Transform child in prefab.transform.children)
			{
				MakePrefab(child.gameObject);
			}
		}

		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			time += deltaTime;
			// Routines started in this frame wait for the next one.
			Routine[] waiting = routines.ToArray();
			// The physics step comes before the scripts, as in Unity: a push moves its body for this step alone.
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				body.velocity = body.force * deltaTime;
				body.force = Vector3.zero;
			}
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (b != null && b.enabled)
				{
					if (!b.started)
					{
						b.started = true;
						Call(b, "Start");
					}
					Call(b, "Update");
				}
			}
			foreach (Routine r in waiting)
			{
				if (r.wake <= time && routines.Remove(r) && r.owner != null)
				{
					Resume(r);
				}
			}
			foreach (GameObject g in new List<GameObject>(dueDestroys.Keys))
			{
				if (dueDestroys[g] <= time)
				{
					dueDestroys.Remove(g);
					DestroyNow(g);
				}
			}
		}

		internal static void Call(Component target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null && m.GetParameters().Length == args.Length)
			{
				m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}

		internal static void Start(MonoBehaviour owner, IEnumerator steps)
		{
			Resume(new Routine { owner = owner, steps = steps });
		}

		private static void Resume(Routine r)
		{
			if (r.steps.MoveNext())
			{
				WaitForSeconds wait = r.steps.Current as WaitForSeconds;
				r.wake = time + (wait == null ? 0 : wait.seconds);
				routines.Add(r);
			}
		}

		internal static void Destroy(GameObject g, float delay)
		{
			double at = time + delay;
			if (g != null && (!dueDestroys.TryGetValue(g, out double was) || at < was))
			{
				dueDestroys[g] = at;
			}
		}

		private static void DestroyNow(GameObject g)
		{
			foreach (Component c in g.components)
			{
				Call(c, "OnDestroy");
				c.destroyed = true;
			}
			g.destroyed = true;
			live.Remove(g);
			foreach (Transform child in g.transform.children.ToArray())
			{
				DestroyNow(child.gameObject);
			}
		}
	}

	public class Object
	{
		internal bool destroyed = false;

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject g = Clone((GameObject)original, null);
			g.name += "(Clone)";
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g;
		}

		private static GameObject Clone(GameObject original, Transform parent)
		{
			GameObject g = (GameObject)original.MemberwiseClone();
			g.components = new List<Component>();
			foreach (Component c in original.components)
			{
				Component copy = (Component)c.MemberwiseClone();
				copy.gameObject = g;
				g.components.Add(copy);
			}
			g.transform = g.GetComponent<Transform>();
			g.transform.children = new List<Transform>();
			g.transform.parent = parent;
			Engine.live.Add(g);
			foreach (Transform child in original.transform.children)
			{
				Clone(child.gameObject, g.transform);
			}
			return g;
		}

		/// <summary>Destroys the object at the end of the frame, or once the delay has run.</summary>
		public static void Destroy(GameObject obj, float t = 0)
		{
			Engine.Destroy(obj, t);
		}

		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Engine.live.SelectMany(g => g.components).OfType<T>().ToArray();
		}

		/// <summary>A destroyed object equals null, as in Unity.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
	}

	public class GameObject : Object
	{
		public string name;
		public int layer = 0;
		public Transform transform;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.live.Add(this);
		}

		public GameObject gameObject { get { return this; } }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.Find(c => c is T) as T;
		}

		/// <summary>Calls the method by name on each behaviour of the object, as the physics does for OnCollisionEnter.</summary>
		public void SendMessage(string method, object value)
		{
			foreach (Component c in components.ToArray())
			{
				Engine.Call(c, method, value);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started = false;

		/// <summary>Runs the routine up to its first yield now; the frame loop resumes it after that.</summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Engine.Start(this, routine);
		}
	}

	public class WaitForSeconds
	{
		public float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
		internal Quaternion rotation = Quaternion.identity;
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform = null;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Vector3 localEulerAngles { get { return rotation.euler; } }

		/// <summary>
		/// Adds to the Euler angle of the axis: the same as Unity's turn about the object's own x while its
		/// z angle is 0, the only turn that the scripts make.
		/// </summary>
		public void Rotate(Vector3 axis, float angle)
		{
			rotation.euler = rotation.euler + axis * angle;
		}

		/// <summary>Moves along the object's own axes, turned about z, then x, then y, as Unity's Euler angles are.</summary>
		public void Translate(float x, float y, float z)
		{
			Turn(ref x, ref y, rotation.euler.z);
			Turn(ref y, ref z, rotation.euler.x);
			Turn(ref z, ref x, rotation.euler.y);
			position = position + new Vector3(x, y, z);
		}

		private static void Turn(ref float a, ref float b, float degrees)
		{
			// Rounded, so that quarter turns move along a world axis exactly.
			double radians = degrees * Math.PI / 180;
			float cos = (float)Math.Round(Math.Cos(radians), 6);
			float sin = (float)Math.Round(Math.Sin(radians), 6);
			float first = a;
			a = first * cos - b * sin;
			b = first * sin + b * cos;
		}
	}

	public struct Quaternion
	{
		internal Vector3 euler;

		public static Quaternion identity { get { return new Quaternion(); } }

		public static Quaternion Euler(float x, float y, float z)
		{
			return new Quaternion { euler = new Vector3(x, y, z) };
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 back { get { return new Vector3(0, 0, -1); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;
	}

	public class Material
	{
		public Color color = new Color { r = 1, g = 1, b = 1, a = 1 };
	}

	public class Mesh
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public Vector3[] normals;
		public int[] triangles;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		private Material ownMaterial = null;

		/// <summary>The renderer's own material, made on first use, so that each clone fades on its own.</summary>
		public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } }
	}

	public class ClothRenderer : Renderer
	{
	}

	/// <summary>No simulation: a force gives the body velocity at the next physics step, for that step alone; gravity moves nothing.</summary>
	public class Rigidbody : Component
	{
		public bool useGravity = true;
		public Vector3 velocity;
		internal Vector3 force;

		public void AddForce(Vector3 force)
		{
			this.force = this.force + force;
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				Camera[] cameras = FindObjectsOfType<Camera>();
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}
	}

	public class AudioSource : Behaviour
	{
		private float level = 1;

		public float volume
		{
			get { return level; }
			set { level = Math.Clamp(value, 0, 1); }
		}
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public static class LayerMask
	{
		// Unity's built-in layers, then the project's own from 8 on, as its Tags and Layers settings list them.
		private static string[] layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Player1", "Player2", "Stage Floor" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layers, layerName);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Mathf
	{
		public static float Min(float a, float b)
		{
			return Math.Min(a, b);
		}
	}

	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static float value { get { return (float)generator.NextDouble(); } }

		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + value * (max - min);
		}
	}
}
