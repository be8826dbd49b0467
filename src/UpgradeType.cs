/// <summary>
/// The in-stage upgrades that a level-up card can offer.
/// </summary>
public enum UpgradeType
{
    Fire,
    Wind,
    PlayerAttack,
    PlayerMoveSpeed,
    PlayerMaxHealth,
    PlayerDefense,
    PlayerPickupRange,
    PlayerHealthRegen,
    Fuma
}
