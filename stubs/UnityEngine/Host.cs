// Stand-in for the Unity engine's frame loop, with Time, Debug and AddComponentMenuAttribute; no physics, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class Host {
		internal static List<Component> components = new List<Component>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<Object> toDestroy = new List<Object>();

		// One frame in Unity's order: Start, Update, coroutines, LateUpdate, then the frame's Destroy calls.
		public static void Step(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.now += deltaTime;
			MonoBehaviour[] behaviours = components.OfType<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started)) {
				b.started = true;
				b.Send("Start");
			}
			Send(behaviours, "Update");
			foreach (Coroutine r in routines.ToArray()) {
				if (!r.stopped && r.owner != null && Time.now >= r.resumeAt)
					r.Resume();
			}
			Send(behaviours, "LateUpdate");
			foreach (Object obj in toDestroy) {
				obj.destroyed = true;
				(obj as GameObject)?.components.ForEach(c => c.destroyed = true);
			}
			toDestroy.Clear();
			components.RemoveAll(c => c.destroyed);
			routines.RemoveAll(r => r.stopped || r.owner == null);
		}

		static void Send(MonoBehaviour[] behaviours, string method) {
			foreach (MonoBehaviour b in behaviours) {
				if (b != null)
					b.Send(method);
			}
		}

		// Destroys every object and sets time back to 0.
		public static void Clear() {
			components.ForEach(c => c.destroyed = c.gameObject.destroyed = true);
			components.Clear();
			routines.Clear();
			toDestroy.Clear();
			Time.now = Time.deltaTime = 0;
		}
	}

	public static class Time {
		internal static double now;
		public static float time { get { return (float)now; } }
		public static float deltaTime { get; internal set; }
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenuAttribute : Attribute {
		/// <summary>
		/// The menu name is ignored here; in Unity it places the script under that path in the
		/// editor's Add Component menu.
		/// </summary>
		public AddComponentMenuAttribute(string menuName) {
		}
	}
}
