/*
 * Editor-creatable asset that stores a single PlayerStats value for sharing.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "Data", menuName = "PlayerStats", order = 1)]
public class PlayerStatsObject : ScriptableObject {
    public PlayerStats stats;
}
