using UnityEngine;
using Xunit;

// The engine stand-in keeps its world in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets a fresh world with the example's race scene in it.</summary>
public abstract class SceneTest
{
    protected readonly RaceScene scene;

    protected SceneTest()
    {
        EngineHost.Reset();
        Random.InitState(7);
        scene = RaceScene.Build();
    }

    protected static void Hold(params KeyCode[] keys)
    {
        Input.heldKeys.Clear();
        Input.heldKeys.UnionWith(keys);
    }

    /// <summary>Return, then the three-second countdown to GO.</summary>
    protected static void StartRace()
    {
        Hold(KeyCode.Return);
        EngineHost.Step();
        Hold();
        EngineHost.Run(3f);
    }
}
