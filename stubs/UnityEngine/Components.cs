// Stand-in for Unity's Rigidbody, AudioSource, Renderer, Collider and Animation: they hold state, nothing simulates it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Rigidbody : Component {
		public bool isKinematic;
		public Vector3 velocity;
		public Vector3 angularVelocity;
	}

	public class AudioSource : Behaviour {
		public float pitch = 1;
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> _states = new List<AnimationState>();
		string _playing;

		public AnimationState this[string name] { get { return _states.Find(s => s.name == name); } }

		// The host's way to give this Animation a named clip of a length.
		public void AddClip(string name, float length) {
			_states.Add(new AnimationState { name = name, length = length });
		}

		public void Play(string name) {
			_playing = name;
		}

		public void CrossFade(string name) {
			_playing = name;
		}

		public bool IsPlaying(string name) {
			return _playing == name;
		}

		public IEnumerator GetEnumerator() {
			return _states.GetEnumerator();
		}
	}

	public class AnimationState {
		public string name;
		public float length;
		public float time;
		public float speed = 1;
	}
}
