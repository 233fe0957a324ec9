// Stand-in for Unity's MonoBehaviour and coroutines: a routine runs to its first yield at once, then Host.Step resumes it.
using System.Collections;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal bool started;

		internal object Send(string method) {
			return GetType().GetMethod(method, Any, null, System.Type.EmptyTypes, null)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			return Run(routine, null);
		}

		public Coroutine StartCoroutine(string methodName) {
			return Run((IEnumerator)Send(methodName), methodName);
		}

		public void StopCoroutine(string methodName) {
			Host.routines.ForEach(r => r.stopped |= r.owner == this && r.name == methodName);
		}

		Coroutine Run(IEnumerator routine, string name) {
			Coroutine coroutine = new Coroutine { owner = this, name = name, routine = routine };
			Host.routines.Add(coroutine);
			coroutine.Resume();
			return coroutine;
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal string name;
		internal IEnumerator routine;
		internal double resumeAt;
		internal bool stopped;

		internal void Resume() {
			stopped |= !routine.MoveNext();
			// Any yielded value other than WaitForSeconds, a yielded Coroutine included, resumes
			// on the next Step here; Unity waits for a yielded Coroutine to finish.
			resumeAt = Time.now + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
		}
	}

	public sealed class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}
}
