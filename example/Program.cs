// The start: plays the host's part on stubs/UnityEngine, recording a moving unit and rewinding it.
using System;
using UnityEngine;

public static class Program
{
	const float FrameTime = 1f / 60;
	
	static void Main() {
		RewindManager manager = new GameObject("Rewind Manager").AddComponent<RewindManager>();
		manager.EnableOnStart = true;
		RewindUnit unit = new GameObject("Unit").AddComponent<RewindUnit>();
		
		// The game moves the unit along x at one unit per second while it is recorded.
		while (Time.time < 4) {
			unit.transform.position = new Vector3(Time.time, 0, 0);
			Host.Step(FrameTime);
		}
		Console.WriteLine("before rewind: x = " + unit.transform.position.x);
		
		RewindManager.StartRewind();
		for (int frame = 1; frame <= 120; frame++) {
			Host.Step(FrameTime);
			if (frame % 30 == 0) {
				Console.WriteLine("rewinding: x = " + unit.transform.position.x);
			}
		}
		RewindManager.StopRewind();
		Console.WriteLine("after rewind: x = " + unit.transform.position.x);
	}
}
