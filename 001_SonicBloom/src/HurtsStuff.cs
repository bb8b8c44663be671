/*
 * Marks a collider as harmful. Each physics step it fills Contacts with up to eight overlapping
 * colliders on hurtMask layers, which HurtStuffSystem then reads. Its settings choose hit
 * direction, stagger strength and the effect prefab.
 */
using UnityEngine;

public class HurtsStuff : MonoBehaviour
{
    public float StaggerStrength;
    public float Damage;

    public float CheckTimer;

    public Color currentColor, targetColor;

    public SpawnType HurtPrefab;

    public enum SpawnType
    {
        Fire,
        Blood
        
    }
    
    public bool SingleDirection;
    public bool reverseDir;
    public bool skipcheck;
    public Vector2 hurtDirection;
    public LayerMask hurtMask;

    public Collider2D col;
    public Collider2D[] Contacts;
    void Start()
    {
        col = GetComponent<Collider2D>();
        Contacts = new Collider2D[8];
    }

    private void FixedUpdate()
    {

        var filter = new ContactFilter2D();
        filter.NoFilter();
        filter.SetLayerMask(hurtMask);

        // Clearing first leaves unfilled slots null, so colliders from the previous step are not
        // reported again.
        for (int i = 0; i < Contacts.Length; i++)
        {
            Contacts[i] = null;
        }

        col.OverlapCollider(filter,Contacts);
    }

    public Vector2 localHurtDirection()
    {
        var parentTransformed = transform.InverseTransformVector(hurtDirection.x, hurtDirection.y, 0).normalized;
        parentTransformed.y = -parentTransformed.y;
        
        return parentTransformed;
    }
}
