/*
 * Spawns one prefab instance for each vertex of this object's mesh and gives each a
 * TargetLocation. Every frame it sets each target to this object's position plus that vertex
 * rotated and scaled by this transform. The spawned objects therefore keep the mesh's shape as the
 * formation moves.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Entities;

public class FormationFlier : MonoBehaviour {
	public float scale;
    public Texture2D formationImage;
	public MeshFilter ourMesh;
	public GameObject prefab;
	List<TargetLocation> Fliers;
	
    // Use this for initialization
    void OnEnable () {
        // Fliers from an earlier enable stay in the list and keep their targets.
        if (Fliers == null) Fliers = new List<TargetLocation>();
		ourMesh = GetComponent<MeshFilter>();

        Vector3[] points = ourMesh.mesh.vertices;
		foreach(Vector3 localPoint in points) {
			var go = BadguySpawnSystem.SpawnAt(transform.position, prefab);
			GameObjectEntity ourEntity = go.GetComponent<GameObjectEntity>();
			TargetLocation location = go.AddComponent<TargetLocation>();
			location.Value = new ITargetLocation() {
				position = transform.position,
				offset = Vector3.zero,
				baseOffset = localPoint
			};
			
			Fliers.Add(location);
        }
    }
	
	// Update is called once per frame
	void Update () {
		Vector2 origin = transform.position;
		
		foreach(var flier in Fliers) {
			// Destroyed fliers compare equal to null and are skipped.
			if (flier == null) continue;
			var target = flier.Value;
			target.position = transform.position;
			target.offset = Matrix4x4.TRS(Vector3.zero, transform.rotation, transform.localScale).MultiplyPoint3x4(target.baseOffset);
			flier.Value = target;
		}
	}
}
