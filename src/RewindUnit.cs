/*
 * Keeps one object's history of samples and applies the state changes the RewindManager asks for.
 * Awake registers the component with the manager; StartRecording sizes the buffer like the
 * manager's ring through InitObj and starts RecordSamples, which stores a sample each interval
 * while the manager's static flags allow it. When a rewind starts it stores a last sample and
 * turns sound and clips backwards; RestoreAllParam later puts physics velocities, pitch and clip
 * speeds back, using a chosen slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[AddComponentMenu("Rewind Manager/Rewind Unit")]
public class RewindUnit : MonoBehaviour {
	public RewindTimeData[] RewData;
	public bool destroyable = true;
	/// <summary>
	/// Free value stored in each sample; the manager blends it back during a rewind, and
	/// RestoreAllParam takes it from the stopping slot.
	/// </summary>
	[System.NonSerialized] public float UserFloat = 1.0f;
	private RewindManager _rewManager;
	private float _accuracy;
	private List<string> _thisAnimNames;
	private float[] _thisAnimSpeed;
	private float _thisAudioPitch;
	
	void Awake() {
		 _rewManager = Singleton<RewindManager>.Instance;
		_rewManager.RewUnits.Add(this);
	}
	
	public void StartRecording() {
		InitObj();
		StartCoroutine(RecordSamples());
	}
	
	public void InitObj()
	{
		_thisAnimNames = new List<string>();
	
		// A new array drops all earlier samples; the empty clip names tell CheckPoint that a slot
		// carries no animation.
		RewData = new RewindTimeData[(int)(_rewManager.MaxRewindDuration * _rewManager.AccuracyFactor)];
		
		for (int i = 0; i < RewData.Length; i++) {
			RewData[i] = new RewindTimeData();
			RewData[i].AnimationPoint = string.Empty;
		}
		
		// Units initialised after the manager's countdown has run out count as created at run
		// time: the slot before the current one is marked, so a rewind reaching it removes them.
		if (_rewManager.TimeToDestroyObj <= 0) {
			if (RewindManager.WrappingEnabled) {
				int storeIndex = RewindManager.CurrentStoreIndex - 1;
				if (storeIndex < 0) {
					storeIndex = RewData.Length - 1;
				}
				Debug.Log("adding rewindUnit, justInstantiated loop iX =" + storeIndex);
				RewData[storeIndex].JustInstantiated = true;
			} else {
				RewData[RewData.Length - 1].JustInstantiated = true;
				Debug.Log("adding rewindUnit, justInstantiated loop iX = RewData.Length - 1");
			}
		}
	
		switch (_rewManager.RecAccuracy)
		{	
			case RewindManager.Accuracy.High:
				_accuracy = 0.1f;
				break;
			case RewindManager.Accuracy.Medium:
				_accuracy = 0.5f;
				break;
			case RewindManager.Accuracy.Low:
				_accuracy = 1.0f;
				break;
		}
		
		// Original clip speeds and pitch are kept so the rewind can negate them and
		// RestoreAllParam can put them back.
		if (this.gameObject.GetComponent<Animation>() != null) {
			foreach (AnimationState aState in animation) {	
				_thisAnimNames.Add(aState.name);
			}
			_thisAnimSpeed = new float[_thisAnimNames.Count];
		
			for (int i = 0; i < _thisAnimSpeed.Length; i++) {
				_thisAnimSpeed[i] = this.gameObject.animation[_thisAnimNames[i]].speed;
			}
		}
		
		if (this.gameObject.GetComponent<AudioSource>() != null) {
			_thisAudioPitch = this.audio.pitch;
		}
		
		SetLastActivity();                                                               
	}
	
	public void SetLastActivity() {
		// Every slot starts as a copy of the present state, so a rewind past the recorded span
		// holds the object still instead of blending toward zero position and scale.
		for (int i = 0; i < RewData.Length; i++) {
			RewData[i].Position = this.gameObject.transform.position;
			RewData[i].Rotation = this.gameObject.transform.rotation;
			RewData[i].Scale = this.gameObject.transform.localScale;
		}
		
		if (this.gameObject.GetComponent<Rigidbody>() != null) {
		for (int i = 0; i < RewData.Length; i++) {                                                  
			RewData[i].RBAngularVelocity = this.rigidbody.angularVelocity;
			RewData[i].RBVelocity = this.rigidbody.velocity;
			RewData[i].RBVelocityMagnitude = this.rigidbody.velocity.magnitude;			
			}
		}
	}
	
	public void StartRewindThis() {					
		SetAllParam();
		
		if (this.rigidbody != null)
			this.gameObject.rigidbody.isKinematic = true;
			
		if (this.audio != null)
			this.audio.pitch = -this.audio.pitch * _rewManager.RewindSpeed;
			
		if (this.animation != null) {
			for (int i = 0; i < _thisAnimSpeed.Length; i++) {
				this.gameObject.animation[_thisAnimNames[i]].speed = -_thisAnimSpeed[i] * _rewManager.RewindSpeed;
			}
		}
	}
	
	public void RestoreAllParam(int rewPoint) {
		UserFloat = RewData[rewPoint].userFloat;
		if (this.gameObject.GetComponent<Rigidbody>() != null) {
			this.gameObject.rigidbody.isKinematic = false;
			// Velocities come from the slot the rewind stopped on, so physics resumes with the
			// motion recorded there.
			this.gameObject.rigidbody.velocity = RewData[rewPoint].RBVelocity;
			this.gameObject.rigidbody.angularVelocity = RewData[rewPoint].RBAngularVelocity;
		}
		if (this.gameObject.GetComponent<AudioSource>() != null) {
			this.audio.pitch = _thisAudioPitch;
		}
		
		if (this.gameObject.GetComponent<Animation>() != null) {
			for (int i = 0; i < _thisAnimSpeed.Length; i++) {
				this.gameObject.animation[_thisAnimNames[i]].speed = _thisAnimSpeed[i];
			}
		}
	}
	
	public void SetAllParam() {
		if (RewindManager.WrappingEnabled) {
			// In wrapping mode the sample goes into the manager's current slot. Otherwise it goes
			// to the last slot, after RecordSamples shifts older samples down.
			int storeIndex = RewindManager.CurrentStoreIndex;
			// The ring reuses slots: the replaced sample's clip and creation marks go with it.
			RewData[storeIndex].AnimationPoint = string.Empty;
			RewData[storeIndex].JustInstantiated = false;
			RewData[storeIndex].Position = this.gameObject.transform.position;
			RewData[storeIndex].Rotation = this.gameObject.transform.rotation;
			RewData[storeIndex].Scale = this.gameObject.transform.localScale;
			RewData[storeIndex].userFloat = UserFloat;
			if (this.rigidbody != null) {
				RewData[storeIndex].RBAngularVelocity = this.rigidbody.angularVelocity;
				RewData[storeIndex].RBVelocity = this.rigidbody.velocity;
				RewData[storeIndex].RBVelocityMagnitude = this.rigidbody.velocity.magnitude;			
			}
		} else {
			RewData[RewData.Length - 1].Position = this.gameObject.transform.position;
			RewData[RewData.Length - 1].Rotation = this.gameObject.transform.rotation;
			RewData[RewData.Length - 1].Scale = this.gameObject.transform.localScale;
			RewData[RewData.Length - 1].userFloat = UserFloat;
			if (this.rigidbody != null) {
				RewData[RewData.Length - 1].RBAngularVelocity = this.rigidbody.angularVelocity;
				RewData[RewData.Length - 1].RBVelocity = this.rigidbody.velocity;
				RewData[RewData.Length - 1].RBVelocityMagnitude = this.rigidbody.velocity.magnitude;			
			}
		}
	}
	
	/// <summary>
	/// Zero speeds stay until RestoreAllParam writes the saved originals back.
	/// </summary>
	public void StopAllAnim() {
		if (this.gameObject.GetComponent<Animation>() != null) {
			for (int i = 0; i < _thisAnimSpeed.Length; i++) {
				this.gameObject.animation[_thisAnimNames[i]].speed = 0;
			}
		}
	}
	
	public void StopAllSound() {
		if (this.gameObject.GetComponent<AudioSource>() != null) {
			this.audio.pitch = 0;
		}
	}
	
	/// <summary>
	/// Both loops sample once per interval while the flags allow it, and otherwise recheck them
	/// after a very short wait.
	/// </summary>
	IEnumerator RecordSamples() {
		if (RewindManager.WrappingEnabled) {
			while (true) {
				if (!RewindManager.IsRewinding && RewindManager.Enabled && !RewindManager.Paused) {
					if (!RewindManager.Paused) {
						SetAllParam();
					}
					yield return new WaitForSeconds(_accuracy);
				} else {
					yield return new WaitForSeconds(0.0001f);
				}
			}
		} else {
			while (true) {
				if (!RewindManager.IsRewinding && RewindManager.Enabled && !RewindManager.Paused) {
					// Shifts each sample one slot toward the start and drops the oldest; a
					// creation mark moves with its sample and is cleared at its old slot, so it is
					// never counted twice.
					for (int i = 0; i < RewData.Length - 1; i++) {
							RewData[i].Position = RewData[i + 1].Position;
							RewData[i].Rotation = RewData[i + 1].Rotation;
							RewData[i].Scale = RewData[i + 1].Scale;
							RewData[i].JustInstantiated = RewData[i + 1].JustInstantiated;
							RewData[i + 1].JustInstantiated = false;
					}
					// Physics and clip fields are shifted only when the matching component exists.
					if (this.gameObject.GetComponent<Rigidbody>() != null) {
						for (int i = 0; i < RewData.Length - 1; i++) {
								RewData[i].RBVelocity = RewData[i + 1].RBVelocity;
								RewData[i].RBVelocityMagnitude = RewData[i + 1].RBVelocityMagnitude;
								RewData[i].RBAngularVelocity = RewData[i + 1].RBAngularVelocity;
						}
					}
					if (this.gameObject.GetComponent<Animation>() != null) {
						for (int i = 0; i < RewData.Length - 1; i++) {
							RewData[i].AnimationPoint = RewData[i + 1].AnimationPoint;
						}
					}
				
					// The newest sample then goes into the freed last slot.
					if (!RewindManager.Paused) {
						SetAllParam();
					}
				
					yield return new WaitForSeconds(_accuracy);
				} else {
					yield return new WaitForSeconds(0.0001f);
				}
			}
		}
	}
}
