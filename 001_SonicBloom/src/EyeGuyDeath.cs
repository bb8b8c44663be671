using Rewired;
using UnityEngine;

/// <summary>
/// Empty component; adding it changes nothing.
/// </summary>
public class EyeGuyDeath : MonoBehaviour {
    // Start is called before the first frame update
    void Start() { }

    // Update is called once per frame
    void Update() { }
}
