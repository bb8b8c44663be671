using UnityEngine;

public class MakeBotsDumb : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        // Start stores AI difficulty zero in PlayerPrefs, so it outlasts this scene.
        PlayerPrefs.SetFloat("AIDifficulty", 0f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
