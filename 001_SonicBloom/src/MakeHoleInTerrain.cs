/*
 * On its first Update it cuts a holeSize hole at this position in the shared destructible terrain,
 * then removes itself so this runs once.
 */
using static CRBootstrap;
using UnityEngine;

public class MakeHoleInTerrain : MonoBehaviour
{
    public float holeSize = 0f;
    bool hasFinished = false;
    private float StartedAt;
    public float shakeTime = .6f;

    private void OnEnable()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Settings.destructibleTerrain.AddHole(transform.position, holeSize);

        Destroy(this);
    }

    private void OnDisable()
    {
    }
}
