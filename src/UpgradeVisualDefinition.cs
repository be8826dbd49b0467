using UnityEngine;

/// <summary>
/// How one upgrade type shows on its card; UpgradeManager fills empty texts with its defaults.
/// levelDescriptions[n - 1] describes reaching level n.
/// </summary>
[System.Serializable]
public class UpgradeVisualDefinition
{
    public UpgradeType type;
    public string displayName;
    public Sprite icon;
    public string acquireDescription;
    public string genericDescription;
    public string[] levelDescriptions;
}
