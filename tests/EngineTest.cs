using System;
using UnityEngine;
using Xunit;

// The game keeps singletons in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on a fresh engine: every object destroyed, time and input back at zero.</summary>
public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		EngineHost.Reset();
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
	}
}
