/*
 * Each physics step, refills Contacts with the player-layer colliders that overlap this object's
 * collider. BounceStuff reads that array to bounce players off the object.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class BouncePlayer : MonoBehaviour
{
    public float Restitution;
    public Vector2 Direction;
    public bool skipExhausted;
    public Collider2D col;
    public float CheckTimer;
    public Collider2D[] Contacts;

    // Start is called before the first frame update
    void Start()
    {
        col = GetComponent<Collider2D>();
        // A capacity of 16 limits how many overlaps one step records.
        Contacts = new Collider2D[16];
    }

    void FixedUpdate()
    {
        ContactFilter2D filter = new ContactFilter2D();
        filter.NoFilter();
        filter.SetLayerMask(CRBootstrap.Settings.playerMask);
        // Old entries are nulled first, because OverlapCollider writes only as many slots as it
        // finds.
        for (int i = 0; i < Contacts.Length; i++)
        {
            Contacts[i] = null;
        }
        col.OverlapCollider(filter, Contacts);
    }
}
