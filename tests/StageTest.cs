using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The tests share one stand-in engine, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a freshly loaded stage (or the dropdown scene) with a fixed Random seed
/// and a save folder of its own, and ends with no script error thrown.
/// </summary>
public abstract class StageTest : IDisposable
{
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "stage-tests", Guid.NewGuid().ToString("N"));

    protected StageTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
    }

    /// <summary>Loads the stage (the saves kept so far stay) and plays its first frame.</summary>
    protected void LoadStage(int seed = 1)
    {
        UnityEngine.Random.InitState(seed);
        StageScene.Load();
        Commands.Frame();
    }

    protected static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// <summary>Stops the random waves so that a test places its own enemies.</summary>
    protected static void StopWaves() => Find<EnemySpawner>().enabled = false;

    /// <summary>The entry of the stage's spawn table with that name (e.g. "Enemy A").</summary>
    protected static EnemySpawnEntry Entry(string displayName) =>
        Find<EnemySpawner>().spawnDatabase.entries.First(e => e.displayName == displayName);

    /// <summary>Puts an enemy of the stage's spawn table (e.g. "Enemy A") into the world.</summary>
    protected static GameObject SpawnEnemy(string displayName, Vector2 position) =>
        UnityEngine.Object.Instantiate(Entry(displayName).prefab, position, Quaternion.identity);

    protected static int CountActive(string name) =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Count(t => t.gameObject.name.Replace("(Clone)", string.Empty) == name);

    public void Dispose()
    {
        if (Directory.Exists(SaveFolder))
        {
            Directory.Delete(SaveFolder, true);
        }

        Assert.Empty(EngineHost.ScriptErrors);
    }
}
