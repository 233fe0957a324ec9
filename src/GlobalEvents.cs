// Game-wide callbacks a game subscribes to, and a null-safe way to invoke them.
using System;

public static class GlobalEvents
{
	public static Action onRewindEnd;
	
	public static void SafeInvoke(Action callback) {
		if (callback != null) {
			callback();
		}
	}
}
