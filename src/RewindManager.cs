/*
 * Records a fixed-length ring of samples for every registered RewindUnit and plays it backwards on
 * request. While recording, the AdvanceStoreIndexes coroutine moves the shared CurrentStoreIndex
 * forward one slot per sample interval, and each unit writes its state into that slot on its own
 * timer. Rewinding starts the CheckPoint coroutine, which steps the index back, while LateUpdate
 * blends each unit from the current slot toward the previous one. RewindUnit reads the static
 * flags Enabled, IsRewinding and Paused directly, so changing them here changes what units record.
 */
using UnityEngine;
using System.Collections;
using System;

public class RewindManager : Singleton<RewindManager>
{
	/// <summary>
	/// Samples per second, set in Awake; in each case of the switch it is the reciprocal of
	/// _accuracy, which the blend in LateUpdate depends on.
	/// </summary>
	[NonSerialized] public int AccuracyFactor;
	
	//Save point accuracy to Rewind
	//higher accuracy uses more resources.
	//Recording from an accuracy to another wont work
	public enum Accuracy 
	{
		High = 0,
		Medium = 1,
		Low = 2
	}
	
	public bool EnableOnStart = false;
	public Accuracy RecAccuracy = Accuracy.Medium;
	public float MaxRewindDuration = 10;
	public float RewindSpeed = 1.0f;
	public static bool WrappingEnabled = true;
	
	[NonSerialized] public bool DestroyCreatedObj = false;
	[NonSerialized] public float LastRecRewPoint = 0;
	[NonSerialized] public bool ShowMyRewFloat = false;
	[NonSerialized] public bool ShowMyRewBool = false;
	/// <summary>
	/// Countdown in seconds, run down by Update while DestroyCreatedObj is set; once it is at or
	/// below zero, units initialised afterwards mark themselves as just instantiated.
	/// </summary>
	[NonSerialized] public float TimeToDestroyObj = 1;
	[NonSerialized] public System.Collections.Generic.List<RewindUnit> RewUnits = new System.Collections.Generic.List<RewindUnit>();
	public static int CurrentStoreIndex;
	public static bool Paused;
	public static bool IsRewinding;
	public static float[] MyRewindFloat;
	public static bool[] MyRewindBool;
	public static bool Enabled = false;
	private float _lastTime = 0;
	private float _lastTimeSet = 0;
	private float _animPointTime = 0;
	private float _accuracy;
	
	private int _prevStoreIndex = 0;
	/// <summary>
	/// Number of slots holding recorded samples, capped at _listLength; forward steps raise it and
	/// rewind steps lower it.
	/// </summary>
	private int _storeSize = 0;
	private int _listLength = 0;

	private float _fillSpeed;
	private float _burnSpeed;
	private float _fillAmount = 0;
	
	public float FillAmount {
		get {
			return _fillAmount;
		}
	}
	
	void Awake() {
		// Meter rate per second: a 10 s duration gives 0.1, so recording fills the meter from 0 to
		// 1 in 10 s, and rewinding drains it RewindSpeed times faster.
		_fillSpeed = 1 / MaxRewindDuration;
		_burnSpeed = _fillSpeed * RewindSpeed;
		TimeToDestroyObj = 1;
		
		switch (RecAccuracy)
		{	
			case Accuracy.High:
				_accuracy = 0.1f;
				AccuracyFactor = 10;
				break;
			case Accuracy.Medium:
				_accuracy = 0.5f;
				AccuracyFactor = 2;
				break;
			case Accuracy.Low:
				_accuracy = 1.0f;
				AccuracyFactor = 1;
				break;
		}
		
		// Slot count: 10 s at Medium gives 10 * 2 = 20 slots, 0.5 s apart; the previous index
		// starts at the last slot, which is what IncStoreIndexes computes for slot 0.
		_listLength = (int)(MaxRewindDuration * AccuracyFactor);
		CurrentStoreIndex = 0;
		_prevStoreIndex = _listLength - 1;
		_storeSize = 0;
		LastRecRewPoint = _listLength - 1;
	}
	
	void Start() {
		if (EnableOnStart) {
			StartRecording();
		}
	}
	
	public void Reset()
	{
        _fillAmount = -0.2f;  //to be sure that level will request finish point in fail-case (if fill-scale wil get negative value)
		IncStoreIndexes(1);
	    GlobalEvents.SafeInvoke(GlobalEvents.onRewindEnd);
	}
	
	public void StartRecording() {
		Enabled = true;
		CurrentStoreIndex = 0;
		_prevStoreIndex = _listLength - 1;
		_storeSize = 0;
		LastRecRewPoint = _listLength - 1;
		StartCoroutine(AdvanceStoreIndexes());
		
		RewUnits.ForEach(x => x.StartRecording());		
	}
	
	void Update() {
		if (!Enabled)
			return;
		
		// The fill only grows while below 1; during a rewind it drains, and onRewindEnd is raised
		// on every frame it stays at or below zero.
		if (!IsRewinding) {
			if (_fillAmount < 1) {
				_fillAmount += _fillSpeed * Time.deltaTime;
			}
		} else {
			_fillAmount -= _burnSpeed * Time.deltaTime;
			
			if (_fillAmount <= 0) {
                GlobalEvents.SafeInvoke(GlobalEvents.onRewindEnd);
			}
		}
		
		if (DestroyCreatedObj) {
			if (TimeToDestroyObj >= 0) {
				TimeToDestroyObj -= Time.deltaTime;
			}
		}
		
		if (IsRewinding) {
			_animPointTime -= Time.deltaTime;
		}
	}
	
	public static void StartRewind() {
		if (Enabled) {
			if (!Paused) {
				if (!IsRewinding) {
					Singleton<RewindManager>.Instance.StartRewindThis();
				}
			}
		}
	}

	public void StartRewindThis()
	{
		Paused = false;
		RewUnits.ForEach(x => x.StartRewindThis());	
		// _lastTime marks the start of the current blend in LateUpdate; CheckPoint is started by
		// name so that StopRewindThis can stop it by the same name.
		_animPointTime = Time.time;
		_lastTime = Time.time;
		StartCoroutine("CheckPoint");
		IsRewinding = true;
	}
	
	public static void StopRewind() {
		if (Enabled) {
			if (IsRewinding) {
				Singleton<RewindManager>.Instance.StopRewindThis();
			}
		}
	}

	public void StopRewindThis()
	{
		Paused = false;
		// Destroyed units compare equal to null in Unity, so they are dropped before the rest take
		// back the state stored in the slot the rewind stopped on.
		RewUnits.RemoveAll(x => x == null);
		RewUnits.ForEach(x => x.RestoreAllParam(CurrentStoreIndex));
		StopCoroutine("CheckPoint");
		IsRewinding = false;
	}
	
	
	public static void RecAnimationPoint(RewindUnit obj, string animationName, RewindTimeData.PlayState playType) {
		if (obj != null) {
			Singleton<RewindManager>.Instance.RecAnimationPointThis(obj, animationName, playType);
		}
	}

	public void RecAnimationPointThis(RewindUnit obj, string animationName, RewindTimeData.PlayState playType)
	{
		// Waits for the clip to finish plus two sample intervals before tagging a slot, e.g. a 1 s
		// clip at Medium waits 1 + 0.5 * 2 = 2 s.
		float animLength = obj.animation[animationName].length + _accuracy * 2;
		StartCoroutine(WaitForSetAnimPoint(animLength, obj, animationName, playType));
	}
	
	public static void FreezeAll() {
		if (Enabled) {
			if (!IsRewinding) {
				Singleton<RewindManager>.Instance.FreezeAllThis();
			}
		}
	}

	public void FreezeAllThis()
	{
		for (int i = 0; i < RewUnits.Count; i++) {
			if (RewUnits[i] != null) {
				RewUnits[i].SetAllParam();	//to set last state
				
				if (RewUnits[i].rigidbody != null)
					RewUnits[i].rigidbody.isKinematic = true;
				
				if (RewUnits[i].audio != null)
					RewUnits[i].audio.pitch = 0;
				
				//this doenst work if the animmation doesnt have an animation component attached
				if (RewUnits[i].animation != null) {
					foreach(AnimationState animState in RewUnits[i].animation) {
						animState.speed = 0;
					}
				}
			}
		}
		// IsRewinding stops both recording coroutines and makes StartRewind do nothing, while
		// Paused makes LateUpdate pin every unit to the current slot.
		Paused = true;
		IsRewinding = true;	//to fake is rewinding

	}
	
	public static void UnfreezeAll() {
		Singleton<RewindManager>.Instance.UnfreezeAllThis();
	}

	public void UnfreezeAllThis()
	{
		for (int i = 0; i < RewUnits.Count; i++) {
			if (RewUnits[i] != null) {
				RewUnits[i].RestoreAllParam(CurrentStoreIndex);
			}
		}
		
		IsRewinding = false;//to remove fake is rewinding
		// Paused stays set for one more sample interval, so RecordSamples, which needs Paused to
		// be false, skips that interval.
		StartCoroutine(WaitForUnfreezeAll());
	}
	
	public void Reload()
	{
		RewUnits.RemoveAll(x => x == null);
		RewUnits.ForEach(x => x.InitObj());
	}
	
	public static void StopRecord() {
		if (IsRewinding) {
			StopRewind();
		}
		Enabled = false;
	}
	
	public static void StartRecord() {
		StopRewind();
		// The countdown is reset before Reload so the reinitialised units are not marked as just
		// instantiated.
		Singleton<RewindManager>.Instance.TimeToDestroyObj = 1;
		Singleton<RewindManager>.Instance.Reload();
		Enabled = true;
	}
	
	IEnumerator WaitForUnfreezeAll() {
		yield return new WaitForSeconds(_accuracy);
		Paused = false;
		
	}
	
	IEnumerator WaitForSetAnimPoint(float t, RewindUnit obj, string animationName, RewindTimeData.PlayState playType) {
		yield return new WaitForSeconds(t);
		if (!IsRewinding) {
			//one slot before the newest sample, to ensure enough time to play animation from start:
			//{_prevStoreIndex} when wrapping, else {RewData.Length - 2}
			if (WrappingEnabled) {
				obj.RewData[_prevStoreIndex].AnimationPoint = animationName;
				obj.RewData[_prevStoreIndex].AnimationPlayState = playType;
			} else {
				obj.RewData[obj.RewData.Length - 2].AnimationPoint = animationName;
				obj.RewData[obj.RewData.Length - 2].AnimationPlayState = playType;
			}
		}	
	}
	
	void LateUpdate() {
		if (Enabled) {
			if (IsRewinding) {			
				if (!Paused) {
				    for (int i = 0; i < RewUnits.Count; i++) {
						if (RewUnits[i] != null) {
							RewindUnit ru = RewUnits[i];
							
							// Blend factor: seconds since the last CheckPoint step times samples
							// per second times speed. At Medium and speed 1, 0.25 s in gives 0.25
							// * 2 = 0.5, halfway to the older slot; it reaches 1 as CheckPoint's
							// wait ends and resets _lastTime.
							float lerp = ((Time.time - _lastTime) * (AccuracyFactor * RewindSpeed));
							ru.transform.position = Vector3.Lerp(ru.RewData[CurrentStoreIndex].Position, ru.RewData[_prevStoreIndex].Position, lerp);
							ru.transform.rotation = Quaternion.Lerp(ru.RewData[CurrentStoreIndex].Rotation, ru.RewData[_prevStoreIndex].Rotation, lerp);
							ru.transform.localScale = Vector3.Lerp(ru.RewData[CurrentStoreIndex].Scale, ru.RewData[_prevStoreIndex].Scale, lerp);
							ru.UserFloat = Mathf.Lerp(ru.RewData[CurrentStoreIndex].userFloat, ru.RewData[_prevStoreIndex].userFloat, lerp);
							// A unit created during recording ends when the rewind reaches its
							// creation slot: it is destroyed if destroyable, otherwise hidden and
							// stripped of collision.
							if (ru.RewData[CurrentStoreIndex].JustInstantiated) {
								if (ru.destroyable) {
									Destroy(RewUnits[i]); 
									Destroy(RewUnits[i].gameObject);
								} else {
									ru.renderer.enabled = false;
									ru.collider.enabled = false;
								}
							}
						}
						
	            	}
				} else {
					for (int i = 0; i < RewUnits.Count; i++) {
						if (RewUnits[i] != null) {
							RewUnits[i].transform.position = RewUnits[i].RewData[CurrentStoreIndex].Position;
							RewUnits[i].transform.rotation = RewUnits[i].RewData[CurrentStoreIndex].Rotation;
							RewUnits[i].transform.localScale = RewUnits[i].RewData[CurrentStoreIndex].Scale;
						}
					}
					
				}
			}
		}
	}

	IEnumerator AdvanceStoreIndexes() {
		while (true) {
			if (!IsRewinding && Enabled) {
				IncStoreIndexes(1);
				yield return new WaitForSeconds(_accuracy);
			} else {
				yield return new WaitForSeconds(0.001f);
			}
		}
	}

	/// <summary>
	/// Moves a value one step past either bound to the other end, e.g. 20 with max 19 gives 0 and
	/// -1 gives 19; IncStoreIndexes only steps by one.
	/// </summary>
	int ClampWrap(int value, int min, int max) {
		if (value < min) {
			return max;
		}
		else if (value > max) {
			return min;
		}
		return value;
	}
	
	void IncStoreIndexes(int amount)
	{
		_storeSize += amount;
		
		if (_storeSize >= _listLength)
			_storeSize = _listLength;

		CurrentStoreIndex += amount;
		CurrentStoreIndex = ClampWrap(CurrentStoreIndex, 0, _listLength - 1);
		
		_prevStoreIndex = CurrentStoreIndex - 1;
		_prevStoreIndex = ClampWrap(_prevStoreIndex, 0, _listLength -1);
		
		// Ends the rewind once backward steps leave one recorded slot; on forward steps StopRewind
		// finds no rewind running and does nothing.
		if (_storeSize <= 1)
			StopRewind();
	}
	
	IEnumerator CheckPoint() {
		if (Enabled) {
			// At most one step per slot, each after a sample interval divided by RewindSpeed, e.g.
			// 0.5 s at speed 2 waits 0.25 s.
			for (int i = 0; i < (MaxRewindDuration * AccuracyFactor); i++) {
				yield return new WaitForSeconds(_accuracy / RewindSpeed);
			  	if (!Paused) {
					//run animations
					for (int j = 0; j < RewUnits.Count; j++) {
						if (RewUnits[j] != null) {
							RewindTimeData data = RewUnits[j].RewData[CurrentStoreIndex];
							
		          			if (data.AnimationPoint != string.Empty) {
								if (data.AnimationPlayState == RewindTimeData.PlayState.Play) {
									// RewindUnit.StartRewindThis negated the clip speeds, so
									// starting the clip at its end plays it backwards.
									RewUnits[j].animation[data.AnimationPoint].time = RewUnits[j].animation[data.AnimationPoint].length;
									RewUnits[j].animation.Play(data.AnimationPoint);
								} else if (data.AnimationPlayState == RewindTimeData.PlayState.CrossFade) {
									RewUnits[j].animation[data.AnimationPoint].time = RewUnits[j].animation[data.AnimationPoint].length;
									RewUnits[j].animation.CrossFade(data.AnimationPoint);
								}
							}			
						}
					}
					_lastTime = Time.time;
					IncStoreIndexes(-1);
				}
	        }
		}	
	}
}
