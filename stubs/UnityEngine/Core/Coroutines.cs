// Stand-in for the engine's coroutine types: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float resumeAt;
		internal int stepFrame;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal float progressValue;
		internal bool done;
		public bool allowSceneActivation = true;

		public bool isDone { get { return done; } }
		public float progress { get { return progressValue; } }

		internal void Complete()
		{
			progressValue = 1f;
			done = true;
		}
	}
}
