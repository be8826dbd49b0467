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

    /// <summary>
    /// While cards are showing, the next level-up waits for their choice. Where UpgradeManager
    /// applies a choice at once, its CompleteLevelUpChoice call from inside ShowUpgradeChoices takes
    /// the next level-up, and the loop here then finds nothing left; each pass pays for its level
    /// first, so none is lost or doubled.
    /// </summary>
    private void ProcessLevelUps()
    {
        while (CanLevelUp() && !IsShowingChoices())
        {
            currentExperience -= experienceToNextLevel;
            currentLevel++;
            LevelUpCount++;
            experienceToNextLevel = GetExperienceToNextLevel(currentLevel);

            if (UpgradeManager.Instance != null)
            {
                UpgradeManager.Instance.ShowUpgradeChoices();
            }
        }
    }

    private bool IsShowingChoices()
    {
        return UpgradeManager.Instance != null && UpgradeManager.Instance.IsShowingChoices;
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
