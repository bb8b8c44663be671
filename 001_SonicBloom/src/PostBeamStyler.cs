/*
 * Styles a beam: Style stretches the particle shape to the given length, tints particles between
 * the given colour and white, and lays the child line across that length centred on the object.
 * Each frame after that, Update shrinks the line's end width toward zero, and once it drops below
 * epsilon it fades the line's colours to clear.
 */
using UnityEngine;

public class PostBeamStyler : MonoBehaviour {
    public LineRenderer fakeCore;
	public Vector3[] positions;
	
	private float endWidth;
	
	/// <summary>
	/// Re-enabling restores full end width, so each use of the beam starts thick.
	/// </summary>
	public void OnEnable() {
		this.fakeCore = GetComponentInChildren<LineRenderer>();
		this.fakeCore.positionCount = 2;
		this.endWidth = 1f;
		this.positions = new Vector3[2];
	}

	public void Style(float length) {
		this.Style(length, Color.white);
	}

	public void Style(float length, Color c) {
		ParticleSystem particleSystem = base.GetComponent<ParticleSystem>();
		
		ParticleSystem.ShapeModule shape = particleSystem.shape;
		shape.scale = new Vector3(length, 1f, 1f);
		
		ParticleSystem.MainModule main = particleSystem.main;
		ParticleSystem.MinMaxGradient startColor = new ParticleSystem.MinMaxGradient(c, Color.white) {
			mode = ParticleSystemGradientMode.TwoColors
		};
		this.positions = new Vector3[4];
		
		// With length 4 the line runs from (-2,0,0) to (2,0,0).
		this.positions[0] = Vector3.right * length / -2f;
		this.positions[1] = Vector3.right * length / 2f;
		
		this.fakeCore.SetPositions(this.positions);
		this.fakeCore.startColor = Color.white;
		
		main.startColor = startColor;
	}

	public void Update() {
		// Each frame keeps 1 - 20·dt of the width, about two thirds at 60 fps.
		this.endWidth = Mathf.Lerp(this.endWidth, 0f, Time.deltaTime*20f);
		// The width grows linearly from 0 at the start of the line to endWidth at its end.
		this.fakeCore.widthCurve = AnimationCurve.Linear(0f, 0f, 1f, this.endWidth);
		if (this.endWidth <= Mathf.Epsilon) {
			this.fakeCore.startColor = Color.Lerp(this.fakeCore.startColor, Color.clear, Time.deltaTime * 3f);
			this.fakeCore.endColor = Color.Lerp(this.fakeCore.endColor, Color.clear, Time.deltaTime * 3f);
		}
	}
}
