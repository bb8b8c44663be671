using UnityEngine;

public class LineRendererFollowTransforms : MonoBehaviour {

    public Transform[] Children;
    private LineRenderer lineRenderer;

	// Use this for initialization
	void Start ()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = Children.Length + 1;
	}
	
	// Update is called once per frame
	void LateUpdate ()
    {
		for(int i = 0; i < Children.Length; i++)
        {
            // Index 0 is never set here. Child positions are converted into this object's local
            // space.
            lineRenderer.SetPosition(i + 1, transform.InverseTransformPoint((Children[i].position)));
        }
	}
}
