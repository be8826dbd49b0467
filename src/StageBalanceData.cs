using UnityEngine;

/// <summary>
/// Per-stage tuning read by EnemySpawner. The defaults change nothing: both multipliers are 1 and
/// both time tables are off.
/// </summary>
[CreateAssetMenu(fileName = "StageBalanceData", menuName = "Game/Stage Balance Data")]
public class StageBalanceData : ScriptableObject
{
    [Header("Multipliers")]
    public float enemyExpMultiplier = 1f;
    public float spawnMultiplier = 1f;

    /// <summary>
    /// Divides the spawn interval by the value of the current time band.
    /// </summary>
    [Header("Density Table")]
    public bool useStage1DensityTable = false;
    public float density0To1Minute = 1f;
    public float density1To3Minutes = 1f;
    public float density3To5Minutes = 1f;
    public float density5To7Minutes = 1f;
    public float density7To10Minutes = 1f;
    public float densityAfter10Minutes = 1f;

    /// <summary>
    /// Spawns per second for each time band; when on, it replaces the spawner's own intervals and
    /// the multipliers above. The defaults follow those intervals roughly.
    /// </summary>
    [Header("Spawn Rate Table")]
    public bool useStage1SpawnRateTable = false;
    public float spawnRate0To30Seconds = 1f;
    public float spawnRate0To1Minute = 1f;
    public float spawnRate1To3Minutes = 1.5f;
    public float spawnRate3To5Minutes = 2f;
    public float spawnRate5To7Minutes = 2.8f;
    public float spawnRate7To10Minutes = 3.5f;
    public float spawnRateAfter10Minutes = 4f;
}
