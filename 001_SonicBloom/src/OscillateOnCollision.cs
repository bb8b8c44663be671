/*
 * Animates a LineRenderer as a vibrating string: numPositions points span Width along x, and
 * Update writes a sine displacement on y whose amplitude, Intensity, decays toward zero.
 */
using UnityEngine;

public class OscillateOnCollision : MonoBehaviour
{

    [SerializeField]
    private LineRenderer GuitarString;

    [SerializeField]
    private int numPositions;

    public float Intensity;
    public float Frequency;
    public float Width;

    private Vector3[] Positions;

    void OnEnable(){
        GuitarString.positionCount = numPositions;
        // Higher frequency thins the string: 100 gives 0.15, and anything above 300 is floored at
        // 0.05.
        GuitarString.startWidth = Mathf.Max(15f / Frequency, 0.05f);
        Positions = new Vector3[numPositions];
    }


    // Update is called once per frame
    void Update()
    {
        Intensity = Mathf.Lerp(Intensity, 0, Time.deltaTime * 5);
        float timeNow = Time.time;
        for(int i = 0; i < numPositions; i++) {

            // The envelope 2 * |0.5 - |perc - 0.5|| is 0 at the ends and 1 mid-string; perc needs
            // numPositions of at least 2.
            float perc = (float) i  / (float) (numPositions - 1);
            Positions[i] = new Vector3(
                Width * (perc - 0.5f),
                Mathf.Sin(timeNow * Frequency + perc * Mathf.PI * 4) * Intensity
                 * Mathf.Abs(0.5f - Mathf.Abs(perc - 0.5f))*2,
                0f
            );

        }
        GuitarString.SetPositions(Positions);
    }
}
