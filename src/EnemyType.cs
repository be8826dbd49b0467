/// <summary>
/// The enemy kinds; EnemySpawner gives D the boss behaviour and summons A around it.
/// </summary>
public enum EnemyType
{
    A,
    B,
    C,
    D,
    E,
    F
}
