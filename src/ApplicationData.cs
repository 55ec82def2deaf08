using UnityEngine;

/// <summary>
/// The player's saved data, kept in PlayerPrefs so that a relaunch finds it again.
/// </summary>
public class ApplicationData : Singleton<ApplicationData>
{
    /// <summary>tmp_id of the reward that the picker turns on until the player chooses one.</summary>
    public const int DEFAULT_REWARD = 9;

    public string UID
    {
        get { return PlayerPrefs.GetString("UID", ""); }
        set { PlayerPrefs.SetString("UID", value); }
    }

    public int SCORE
    {
        get { return PlayerPrefs.GetInt("SCORE", 0); }
        set { PlayerPrefs.SetInt("SCORE", value); }
    }

    public int CURRENT_LEVEL
    {
        get { return PlayerPrefs.GetInt("CURRENT_LEVEL", 1); }
        set { PlayerPrefs.SetInt("CURRENT_LEVEL", value); }
    }

    public int FRUITCOUNT
    {
        get { return PlayerPrefs.GetInt("FRUITCOUNT", 0); }
        set { PlayerPrefs.SetInt("FRUITCOUNT", value); }
    }

    public int SELECT_REWARDINT
    {
        get { return PlayerPrefs.GetInt("SELECT_REWARDINT", DEFAULT_REWARD); }
        set { PlayerPrefs.SetInt("SELECT_REWARDINT", value); }
    }
}
