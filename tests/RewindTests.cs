// The tests: one scene a test, built as the example builds it and stepped 0.1 s a frame.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Medium accuracy, the default, saves every 5 frames.
public class RewindTests
{
	readonly RewindManager _manager;
	readonly RewindUnit _unit;
	
	/// <summary>
	/// xUnit makes a new instance per test, but the rewind flags and onRewindEnd are static, so
	/// they and the stub host are reset here.
	/// </summary>
	public RewindTests() {
		Host.Clear();
		RewindManager.Enabled = RewindManager.IsRewinding = RewindManager.Paused = false;
		RewindManager.WrappingEnabled = true;
		GlobalEvents.onRewindEnd = null;
		_manager = new GameObject("Manager").AddComponent<RewindManager>();
		_manager.EnableOnStart = true;
		_unit = Unit();
	}
	
	static RewindUnit Unit() {
		GameObject obj = new GameObject("Unit");
		obj.AddComponent<Rigidbody>();
		obj.AddComponent<AudioSource>();
		obj.AddComponent<Animation>().AddClip("jump", 0.5f);
		obj.AddComponent<Renderer>();
		obj.AddComponent<Collider>();
		return obj.AddComponent<RewindUnit>();
	}
	
	// Steps frames; while moving, the game puts the unit at x = time before each frame.
	void Run(int frames, bool moving = true) {
		for (int i = 0; i < frames; i++) {
			if (moving) {
				_unit.transform.position = new Vector3(Time.time, 0, 0);
			}
			Host.Step(0.1f);
		}
	}
	
	/// <summary>
	/// Rounded to three places since positions come from summed 0.1 s steps, which land near, not
	/// on, values like 0.5.
	/// </summary>
	float[] Xs(int from, int count) {
		return _unit.RewData.Skip(from).Take(count).Select(d => (float)System.Math.Round(d.Position.x, 3)).ToArray();
	}
	
	[Fact]
	public void RecordSavesOneSlotPerInterval() {
		// One save per 5 frames gives saves at frames 1, 6, 11, 16 and 21, of x = 0 to 2; slot 6
		// keeps its default 0.
		Run(21);
		Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f, 2f, 0f }, Xs(1, 6));
	}
	
	[Theory]
	[InlineData(RewindManager.Accuracy.High, 100, 0.1f)]
	[InlineData(RewindManager.Accuracy.Low, 10, 1f)]
	public void AccuracySizesTheRingAndTheInterval(RewindManager.Accuracy accuracy, int slots, float interval) {
		_manager.RecAccuracy = accuracy;
		// AddComponent already ran Awake with the default accuracy, so it is run again to size the
		// ring for the new one.
		typeof(RewindManager).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_manager, null);
		Run(12);
		Assert.Equal(slots, _unit.RewData.Length);
		Assert.Equal(new[] { 0f, interval }, Xs(1, 2));
	}
	
	[Fact]
	public void RewindMovesBackAndStopRestoresPhysicsAndPitch() {
		_unit.rigidbody.velocity = new Vector3(3, 0, 0);
		Run(40);
		RewindManager.StartRewind();
		Run(10, false);
		// The last save held x = 3.5, from frame 36; ten rewind frames go back one second to 2.5.
		Assert.Equal(2.5f, _unit.transform.position.x, 3);
		Assert.True(_unit.rigidbody.isKinematic);
		Assert.Equal(-1f, _unit.audio.pitch);
		// Zeroed first, so a 3 after StopRewind shows the velocity is restored from before the
		// rewind.
		_unit.rigidbody.velocity = new Vector3(0, 0, 0);
		RewindManager.StopRewind();
		Assert.False(_unit.rigidbody.isKinematic);
		Assert.Equal(3f, _unit.rigidbody.velocity.x);
		Assert.Equal(1f, _unit.audio.pitch);
	}
	
	[Fact]
	public void RewindStopsWhenTheHistoryRunsOut() {
		Run(20);
		RewindManager.StartRewind();
		// The saves span x = 0 to 1.5, which two seconds of rewind outrun.
		Run(20, false);
		Assert.False(RewindManager.IsRewinding);
		Assert.True(_unit.transform.position.x < 0.5f);
	}
	
	[Fact]
	public void MeterFillsDrainsAndEndsTheRewindWhenEmptied() {
		int ends = 0;
		GlobalEvents.onRewindEnd = () => ends++;
		Run(20);
		// Two seconds of recording fill 0.2; half a second of rewind below drains 0.05.
		Assert.Equal(0.2f, _manager.FillAmount, 3);
		RewindManager.StartRewind();
		Run(5, false);
		Assert.Equal(0.15f, _manager.FillAmount, 3);
		Assert.Equal(0, ends);
		// Reset drives the meter below zero and raises onRewindEnd at once; the next frame raises
		// it again.
		_manager.Reset();
		Assert.True(_manager.FillAmount < 0);
		Assert.Equal(1, ends);
		Run(1, false);
		Assert.Equal(2, ends);
	}
	
	[Fact]
	public void FreezeHoldsUnitsAndUnfreezeGivesThemBack() {
		Run(10);
		RewindManager.FreezeAll();
		float x = _unit.transform.position.x;
		// The game still writes x = time each frame, so an unchanged x shows the frozen unit is
		// held.
		Run(5);
		Assert.Equal(x, _unit.transform.position.x);
		Assert.True(_unit.rigidbody.isKinematic);
		Assert.Equal(0f, _unit.audio.pitch);
		Assert.Equal(0f, _unit.animation["jump"].speed);
		RewindManager.UnfreezeAll();
		Assert.False(_unit.rigidbody.isKinematic);
		Assert.Equal(1f, _unit.audio.pitch);
		Assert.Equal(1f, _unit.animation["jump"].speed);
		// Paused outlasts the unfreeze and clears over the next frames, after which saving moves
		// the store index again.
		Assert.True(RewindManager.Paused);
		int index = RewindManager.CurrentStoreIndex;
		Run(5);
		Assert.False(RewindManager.Paused);
		Assert.NotEqual(index, RewindManager.CurrentStoreIndex);
	}
	
	/// <summary>
	/// The unit appears 1.1 s in and records for one second, so 1.5 s of rewind reaches past its
	/// creation.
	/// </summary>
	RewindUnit Created(bool destroyable) {
		_manager.DestroyCreatedObj = true;
		Run(11);
		RewindUnit created = Unit();
		created.destroyable = destroyable;
		created.StartRecording();
		Run(10);
		RewindManager.StartRewind();
		Run(15, false);
		return created;
	}
	
	[Fact]
	public void RewindToItsCreationDestroysACreatedUnit() {
		RewindUnit created = Created(true);
		Assert.True(created == null);
		Assert.True(created.gameObject == null);
	}
	
	[Fact]
	public void CreatedUnitNotDestroyableIsHiddenAndReusedSlotsLoseTheirMarks() {
		RewindUnit created = Created(false);
		Assert.True(created != null);
		Assert.False(created.renderer.enabled);
		Assert.False(created.collider.enabled);
		RewindManager.StopRewind();
		created.renderer.enabled = true;
		RewindManager.RecAnimationPoint(created, "jump", RewindTimeData.PlayState.Play);
		// Twelve seconds of saves refill the slots that held the marks, so the 10 s rewind meets
		// neither the creation mark nor the animation point.
		Run(120);
		RewindManager.StartRewind();
		Run(100, false);
		Assert.True(created.renderer.enabled);
		Assert.False(created.animation.IsPlaying("jump"));
	}
	
	[Fact]
	public void RewindThroughAnAnimationPointPlaysTheClipBackwardsFromItsEnd() {
		Run(20);
		RewindManager.RecAnimationPoint(_unit, "jump", RewindTimeData.PlayState.Play);
		Run(20);
		RewindManager.StartRewind();
		// The point was recorded 2 s in and the rewind starts from 3.5 s, so one second back the
		// clip has not started; half a second more reaches it.
		Run(10, false);
		Assert.False(_unit.animation.IsPlaying("jump"));
		Run(5, false);
		AnimationState jump = _unit.animation["jump"];
		Assert.True(_unit.animation.IsPlaying("jump"));
		Assert.Equal(jump.length, jump.time);
		Assert.Equal(-1f, jump.speed);
	}
	
	[Fact]
	public void StopRecordEndsRewindAndRecordingAndStartRecordBeginsAfresh() {
		RewindUnit other = Unit();
		Run(20);
		RewindManager.StartRewind();
		Run(5, false);
		RewindManager.StopRecord();
		Assert.False(RewindManager.IsRewinding);
		int index = RewindManager.CurrentStoreIndex;
		Run(10);
		Assert.Equal(index, RewindManager.CurrentStoreIndex);
		Object.Destroy(other.gameObject);
		_unit.transform.position = new Vector3(7, 0, 0);
		// Destroy takes effect only at a frame's end, so one frame runs before StartRecord lists
		// just the live unit.
		Run(1, false);
		RewindManager.StartRecord();
		Assert.Equal(new[] { _unit }, _manager.RewUnits);
		Assert.All(_unit.RewData, d => Assert.Equal(7f, d.Position.x));
		Run(5, false);
		Assert.NotEqual(index, RewindManager.CurrentStoreIndex);
	}
	
	[Fact]
	public void StopAllAnimAndSoundSilenceTheUnit() {
		Run(1);
		_unit.StopAllAnim();
		_unit.StopAllSound();
		Assert.Equal(0f, _unit.animation["jump"].speed);
		Assert.Equal(0f, _unit.audio.pitch);
	}
}
