/*
 * Each frame, places every OffscreenFollower marker whose target has left the main camera's view.
 * Reaped markers lose their entity through the deferred command buffer and their GameObject
 * shortly after. For the rest, when the target is off-screen and the game is unpaused, the marker
 * is pinned inside the nearest screen edge and scaled by the target's distance to the LevelBounds
 * collider's edges, and its camera is aimed at the target. Visible markers are then bucketed by
 * rough direction, and buckets holding two or more have their offsets spread apart so the markers
 * do not stack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

public class OffscreenFollowerPlacementSystem : ComponentSystem
{
    /// <summary>
    /// Injected group of entities carrying OffscreenFollower and a GameObject, refilled before each
    /// OnUpdate.
    /// </summary>
    [Inject] private CurrentFollowers _followers;
    
        
        struct CurrentFollowers
        {
            public readonly int            Length;
            public EntityArray Entities;
            public ComponentArray<OffscreenFollower> Followers;
            public GameObjectArray GameObjects;
        }

        protected override void OnUpdate()
        {
            var slots = new Dictionary<int, List<OffscreenFollower>>();
            // Needs a LevelBounds object with a Collider2D in the scene.
            var levelBoundsComponent = Object.FindObjectOfType<LevelBounds>();
            var c = levelBoundsComponent.GetComponent<Collider2D>();

            for (int i = 0; i < _followers.Length; i++)
            {
                var follower = _followers.Followers[i];
                
                if (follower.reap)
                {
                    PostUpdateCommands.DestroyEntity(_followers.Entities[i]);
                    // The entity goes when the command buffer plays back after this update, and
                    // the GameObject after two frames' worth of time.
                    Object.Destroy(_followers.GameObjects[i], Time.deltaTime * 2);
                }
                else
                {
                    // Hideous approximations of where things are on screen

                    var pos = follower.GetTargetPosition();
                    var vp = Camera.main.WorldToViewportPoint(pos); // WE DEAL IN NORMALIZED SPACE

                    // A target counts as off-screen only when it is more than 1% of the view past
                    // an edge, so vp.x = 1.005 stays on-screen.
                    if (Time.timeScale == 1 && // this now just indicates if we're hitting the pause button 
                        (vp.x < -0.01f || vp.x > 1.01f || vp.y > 1.01f || vp.y < -0.01f)) // 0.01 is a small epsilon
                    {
                        // The marker camera sits 40 units behind the target along -z.
                        follower.SetCameraPosition(follower.GetTargetPosition() + Vector3.back * 40);

                        follower.onScreenPoint = vp;
                        var proj = new Vector3(Mathf.Clamp01(vp.x), Mathf.Clamp01(vp.y), vp.z);
                        var center = Vector3.one * 0.5f;
                        center.z = vp.z;
                        // Direction from the screen center to the target in viewport space, used
                        // below to pull the marker inward.
                        follower.inset = vp - center;

                        // relative to point, not screen
                        var minDist = Mathf.Abs(Mathf.Min(Mathf.Min(pos.x - c.bounds.min.x, c.bounds.max.x - pos.x),
                            Mathf.Min(pos.y - c.bounds.min.y, c.bounds.max.y - pos.y)));

                        // Distance to the nearest level edge, made positive, mapped over 0 to 5
                        // units: 2 units gives 0.4, and 5 or more gives 1.
                        var scaleFactor = follower.remap01(minDist, 0, 5);

                        // Grows at once but shrinks smoothly: old 1.0, new 0.4 and dt 0.02 give a
                        // lerp of 0.94, which wins the max.
                        scaleFactor = Mathf.Max(scaleFactor, (Mathf.Lerp(follower.scaleFactor, scaleFactor, Time.deltaTime*5f)));
                        follower.scaleFactor = scaleFactor;
                        
                        // Clamped viewport point in world space, 2 units forward, pulled inward by
                        // 1.65 * scale along inset and back by 1 - scale, so smaller markers sit
                        // further back.
                        follower.edgePosition = 
                            Camera.main.ViewportToWorldPoint(proj) 
                            + Vector3.forward * 2 
                            - (follower.inset).normalized * 1.65f * scaleFactor
                            + Vector3.back * (1 - scaleFactor);

                        follower.transform.localScale = scaleFactor * Vector3.one;
                        follower.UpdateCamera(true, follower.scaleFactor);
                        follower.visible = true;
                        
                    }
                    else
                    {
                        follower.visible = false;
                        // Hidden markers are parked far away and their camera stops rendering.
                        follower.transform.position = Vector3.one * 10000f;
                        follower.UpdateCamera(false);
                    }

                    if(!follower.visible)
                        continue;

                    // Direction from the world origin to the target, not from the camera.
                    Vector2 direction = follower.GetTargetPosition().normalized;
                    // inLeft and inRight are opposites, so a marker joins at most one side; both
                    // are 0 when the x part is within about ±0.25, and such markers join no slot.
                    var inLeft    = Mathf.RoundToInt(Vector2.Dot(direction, Vector2.left) * 2);
                    var inRight   = Mathf.RoundToInt(Vector2.Dot(direction, Vector2.right) * 2);

                    // Vertical part in tenths, times 100: direction (-0.8, 0.6) gives inLeft 2,
                    // yHash 600 and key 602, while (0.8, 0.6) gives the right key 2 + 600 + 1000 =
                    // 1602.
                    var yHash = Mathf.RoundToInt(Vector2.Dot(direction, Vector2.up) * 10) * 100;

                    // works, but not that accurately cause i wrote it all on a napkin

                    // a way of positioning entities on overlap circles
                    // as distance is equal, then population determines distance from frustrum boundary point

                    if (inLeft > 0)
                    {
                        if (slots.ContainsKey(inLeft + yHash))
                        {
                            var colliders = slots[inLeft + yHash];
                            colliders.Add(follower);
                            slots[inLeft + yHash] = colliders;
                        }
                        else
                        {
                            // A slot's first member eases its offset back toward zero.
                            follower.offset = Vector3.Lerp(follower.offset, Vector3.zero, Time.deltaTime * 5f);
                            slots[inLeft + yHash] = new List<OffscreenFollower> {follower};
                        }
                    }


                    if (inRight > 0)
                    {
                        if (slots.ContainsKey(inRight + yHash + 1000))
                        {
                            var colliders = slots[inRight + yHash + 1000];
                            colliders.Add(follower);
                            slots[inRight + yHash + 1000] = colliders;
                        }
                        else
                        {
                            follower.offset = Vector3.Lerp(follower.offset, Vector3.zero, Time.deltaTime * 5f);
                            slots[inRight + yHash + 1000] = new List<OffscreenFollower> {follower};
                        }
                    }
                }
            }

            foreach (var slot in slots)
            {
                var members = slot.Value;

                // Lone markers keep the offset eased above.
                if (members.Count < 2)
                    continue;

                // Sorted by smallest scaleFactor first, so the smallest marker becomes the anchor.
                members.Sort();

                var last = Vector3.zero;
                var dist = 0f;

                foreach (var o in members)
                {
                    // dist grows by max(scale / 2, 0.25) per member, so later members may be
                    // pushed further.
                    dist += System.Math.Max(o.scaleFactor / 2, 0.25f);
                    // last is set only here, so every later member is measured against the first
                    // member's target.
                    if (last == Vector3.zero)
                    {
                        o.offset = last;
                        last = o.GetTargetPosition();
                        continue;
                    }

                    var vec = last - o.GetTargetPosition();
                    
                    // The offset points toward the anchor's target and is capped by dist: a gap of
                    // 3 with two scale-1 markers gives min(3, 2) * 0.5 = 1; LateUpdate subtracts
                    // it, moving the marker away.
                    o.offset = vec.normalized * Mathf.Min(vec.magnitude, dist * 2) * 0.5f;
                }
            }
        }
}
