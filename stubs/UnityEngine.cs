// A plain stand-in for the Unity engine, written for this game: only the members that the game and
// its host use. It keeps objects, components and coroutines in memory, sends the behaviours their
// messages when the host runs a frame, and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object obj) { return obj != null; }

		// A destroyed object equals null, as the game's checks expect.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		/// <summary>
		/// Unlike Unity, where a destroyed object's Equals(null) is true, this compares references
		/// only.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Copies the object with its children and components; fields that point inside the copied
		/// hierarchy point at the copies.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			var copies = new Dictionary<Object, Object>();
			// Only a GameObject can be copied in this stub. Unity's Instantiate also accepts a
			// component and copies its object with it.
			GameObject copy = ((GameObject)original).CopyUnder(null, copies);
			copy.name = original.name + "(Clone)";
			foreach (Component component in copies.Values.OfType<Component>())
			{
				for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object valueCopy))
						{
							field.SetValue(component, valueCopy);
						}
					}
				}
			}
			foreach (MonoBehaviour behaviour in copies.Values.OfType<MonoBehaviour>())
			{
				behaviour.Enter();
			}
			return copy;
		}

		/// <summary>
		/// Unity destroys at the end of the frame and also accepts components. This stub removes a
		/// GameObject at once and casts anything else to GameObject.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj)
			{
				((GameObject)obj).Remove();
			}
		}
	}

	public sealed class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		private bool activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
		}

		public Transform transform { get; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Unlike Unity, activating an object sends no OnEnable and no late Awake. A behaviour
		/// added while inactive never gets Awake, though it still gets Start once active.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components.Add(component);
			(component as MonoBehaviour)?.Enter();
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		/// <summary>
		/// Unity's parameterless GetComponentsInChildren skips inactive objects. This stub includes
		/// them.
		/// </summary>
		public T[] GetComponentsInChildren<T>()
		{
			return transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		}

		internal GameObject CopyUnder(Transform parent, Dictionary<Object, Object> copies)
		{
			var copy = new GameObject(name) { activeSelf = activeSelf };
			copies[this] = copy;
			copies[transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.rotation = transform.rotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component component in components.Where(c => c != transform))
			{
				Component componentCopy = component.Copy();
				componentCopy.gameObject = copy;
				copy.components.Add(componentCopy);
				copies[component] = componentCopy;
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.CopyUnder(copy.transform, copies);
			}
			return copy;
		}

		internal void Remove()
		{
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.Remove();
			}
			transform.parent = null;
			foreach (Component component in components)
			{
				(component as MonoBehaviour)?.Leave();
				component.destroyed = true;
			}
			destroyed = true;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		internal virtual Component Copy() { return (Component)MemberwiseClone(); }
	}

	/// <summary>
	/// Keeps local values only: with nothing drawn, position is the localPosition and rotation
	/// carries the Euler angles.
	/// </summary>
	public sealed class Transform : Component
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion rotation;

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

		public Vector3 position { get { return localPosition; } set { localPosition = value; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = new Quaternion { eulerAngles = value }; } }

		public bool IsChildOf(Transform parent)
		{
			for (Transform transform = this; transform != null; transform = transform.parentTransform)
			{
				if (transform == parent)
				{
					return true;
				}
			}
			return false;
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			return new[] { this }.Concat(children.SelectMany(child => child.SelfAndDescendants()));
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();

		internal override Component Copy()
		{
			var copy = (Renderer)base.Copy();
			copy.material = new Material { color = material.color };
			return copy;
		}
	}

	public class Material : Object
	{
		public Color color;
	}

	public class Camera : Component
	{
		public float fieldOfView = 60;
	}

	/// <summary>
	/// Awake, Start, Update and OnDestroy are found by name, as Unity does.
	/// </summary>
	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(string methodName)
		{
			var coroutine = new Coroutine { owner = this, steps = (IEnumerator)GetType().GetMethod(methodName).Invoke(this, null) };
			Engine.coroutines.Add(coroutine);
			coroutine.Advance();
		}

		public void StopAllCoroutines()
		{
			Engine.coroutines.RemoveAll(coroutine => coroutine.owner == this);
		}

		internal void Send(string message)
		{
			GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
				?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal void Enter()
		{
			Engine.behaviours.Add(this);
			if (gameObject.activeInHierarchy)
			{
				Send("Awake");
			}
		}

		internal void Leave()
		{
			Send("OnDestroy");
			Engine.behaviours.Remove(this);
			StopAllCoroutines();
		}

		internal override Component Copy()
		{
			var copy = (MonoBehaviour)base.Copy();
			copy.started = false;
			return copy;
		}
	}

	internal class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator steps;
		internal float resumeAt;

		internal void Advance()
		{
			if (!steps.MoveNext())
			{
				Engine.coroutines.Remove(this);
			}
			else
			{
				resumeAt = Engine.time + (steps.Current is WaitForSeconds wait ? wait.seconds : 0);
			}
		}
	}

	/// <summary>
	/// The host's part runs the frames: Start before a behaviour's first Update, then Update on
	/// every behaviour active in the hierarchy, then the coroutines that are due.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static float time;

		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			time += deltaTime;
			MonoBehaviour[] frame = behaviours.ToArray();
			foreach (MonoBehaviour behaviour in frame)
			{
				if (behaviour && !behaviour.started && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.started = true;
					behaviour.Send("Start");
				}
			}
			foreach (MonoBehaviour behaviour in frame)
			{
				if (behaviour && behaviour.started && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.Send("Update");
				}
			}
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutines.Contains(coroutine) && coroutine.owner.gameObject.activeInHierarchy && time >= coroutine.resumeAt)
				{
					coroutine.Advance();
				}
			}
			Input.EndFrame();
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		R = 114,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	/// <summary>
	/// The host says which keys are held; a key is down only in the frame it was first held.
	/// </summary>
	public static class Input
	{
		private static HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();

		public static void SetHeldKeys(params KeyCode[] keys) { held = new HashSet<KeyCode>(keys); }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !heldBefore.Contains(key); }

		internal static void EndFrame() { heldBefore = held; }
	}

	/// <summary>
	/// Keeps its ints in PlayerPrefs.txt in the working folder, read at first use and written on
	/// each change.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.txt";
		private static Dictionary<string, int> values;

		private static Dictionary<string, int> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, int>();
					foreach (string line in File.Exists(FileName) ? File.ReadAllLines(FileName) : new string[0])
					{
						int split = line.LastIndexOf('=');
						values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return Values.TryGetValue(key, out int value) ? value : 0; }
		/// <summary>
		/// Unity keeps these in a platform store and writes them on PlayerPrefs.Save or quit. This
		/// stub rewrites the file on each SetInt and DeleteKey.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }

		private static void Save() { File.WriteAllLines(FileName, values.Select(pair => pair.Key + "=" + pair.Value)); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)Math.PI / 180;

		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Quaternion
	{
		/// <summary>
		/// Holds the Euler angles exactly as set. Unity converts them to a rotation and reads them
		/// back normalised to 0 to 360.
		/// </summary>
		internal Vector3 eulerAngles;
	}

	public struct Color
	{
		public float r, g, b, a;

		public static Color red { get { return new Color { r = 1, a = 1 }; } }
		public static Color green { get { return new Color { g = 1, a = 1 }; } }
		public static Color blue { get { return new Color { b = 1, a = 1 }; } }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditModeAttribute : Attribute { }
}
