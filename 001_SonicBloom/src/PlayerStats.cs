/// <summary>
/// A character's tuning, kept in a PlayerStatsObject asset.
/// </summary>
[System.Serializable]
public struct PlayerStats { }
