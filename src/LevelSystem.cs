using UnityEngine;

/// <summary>
/// The player's level and experience. Each level-up is counted and opens the upgrade choices; the
/// next one waits until CompleteLevelUpChoice, then comes at once if the experience covers it.
/// </summary>
public class LevelSystem : MonoBehaviour
{
    /// <summary>
    /// The experience from level 1 to 2; each later level needs experienceGrowthPerLevel more, so
    /// with 10 and 5 the thresholds are 10, 15, 20 and so on.
    /// </summary>
    [Header("Experience Threshold")]
    public int firstExperienceToNextLevel = 10;
    public int experienceGrowthPerLevel = 5;

    [Header("Runtime")]
    public int currentLevel = 1;
    public int currentExperience = 0;
    public int experienceToNextLevel = 10;

    /// <summary>
    /// The level-ups of this stage; GameManager turns them into upgrade points.
    /// </summary>
    public int LevelUpCount { get; private set; }

    /// <summary>
    /// Set while the cards of a level-up are showing; no further level-up starts until the choice
    /// completes.
    /// </summary>
    private bool isWaitingForChoice;

    /// <summary>
    /// Set while ProcessLevelUps runs, so a CompleteLevelUpChoice made from inside
    /// ShowUpgradeChoices hands back to the running loop instead of starting a second one.
    /// </summary>
    private bool isProcessingLevelUps;

    private void Awake()
    {
        currentLevel = Mathf.Max(1, currentLevel);
        currentExperience = Mathf.Max(0, currentExperience);
        experienceToNextLevel = GetExperienceToNextLevel(currentLevel);
    }

    public void AddExperience(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        currentExperience += amount;
        ProcessLevelUps();
    }

    /// <summary>
    /// Called by UpgradeManager once a choice is applied (after play resumes); a level-up that the
    /// experience already covers starts right away.
    /// </summary>
    public void CompleteLevelUpChoice()
    {
        isWaitingForChoice = false;
        ProcessLevelUps();
    }

    /// <summary>
    /// Threshold for leaving the given level: first + (level - 1) × growth, at least 1 so that a
    /// zero threshold cannot level up forever.
    /// </summary>
    private int GetExperienceToNextLevel(int level)
    {
        int threshold = firstExperienceToNextLevel + Mathf.Max(0, level - 1) * experienceGrowthPerLevel;
        return Mathf.Max(1, threshold);
    }

    private void ProcessLevelUps()
    {
        if (isProcessingLevelUps)
        {
            return;
        }

        isProcessingLevelUps = true;
        try
        {
            while (!isWaitingForChoice && CanLevelUp())
            {
                currentExperience -= experienceToNextLevel;
                currentLevel++;
                LevelUpCount++;
                experienceToNextLevel = GetExperienceToNextLevel(currentLevel);

                isWaitingForChoice = true;
                UpgradeManager upgradeManager = UpgradeManager.Instance;
                try
                {
                    if (upgradeManager != null)
                    {
                        upgradeManager.ShowUpgradeChoices();
                    }
                }
                finally
                {
                    // Only cards left on screen keep the wait. Without them the choice was either
                    // applied inside ShowUpgradeChoices (which already cleared the wait) or
                    // skipped, and in both cases nothing would ever complete it.
                    if (upgradeManager == null || !upgradeManager.IsShowingChoices)
                    {
                        isWaitingForChoice = false;
                    }
                }
            }
        }
        finally
        {
            isProcessingLevelUps = false;
        }
    }

    /// <summary>
    /// No level-up starts once the stage has ended, so no cards open over the result panel; the
    /// experience is still kept.
    /// </summary>
    private bool CanLevelUp()
    {
        if (GameManager.Instance != null && GameManager.Instance.IsGameOver)
        {
            return false;
        }

        return currentExperience >= experienceToNextLevel;
    }
}
