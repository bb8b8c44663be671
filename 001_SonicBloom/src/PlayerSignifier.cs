using TMPro;
using UnityEngine;

/// <summary>
/// The name tag over an avatar ("P1", "CPU"), shown by a TextMeshPro on it or its children.
/// </summary>
public class PlayerSignifier : MonoBehaviour {
	public void SetName(string playerName) {
		GetComponentInChildren<TextMeshPro>().text = playerName;
	}
}
