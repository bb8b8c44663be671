/*
 * Frames the players with an orthographic camera. Each frame it builds a box from the camera's
 * position, from each player's position projected two frames ahead by velocity, and from each dead
 * player. It eases the camera's size and position toward that box, adds noise-driven screen shake,
 * and clamps the view inside the CameraOperator's level bounds. Easing uses unscaled delta time so
 * the camera keeps moving during the slow motion set by CameraOperator.SetTempTarget, and a
 * temporary target, when set, replaces the normal framing.
 */
using System.Diagnostics;
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;
using Unity.Mathematics;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using float2 = Unity.Mathematics.float2;
using Vector3 = UnityEngine.Vector3;

public class PlaceCameraSystem : ComponentSystem
{
    private struct PlayersFilter
    {
        public readonly int Length;
        public readonly EntityArray Entities;
        public readonly ComponentDataArray<Stamina> Players;
        public readonly ComponentDataArray<Velocity> Velocities;
        public readonly ComponentDataArray<Position2D> Positions;
    }
    private struct AIPlayersFilter
    {
        public readonly int Length;
        public readonly EntityArray Entities;
        public readonly ComponentDataArray<Stamina> Players;
        public readonly ComponentDataArray<Velocity> Velocities;
        public readonly ComponentDataArray<Position2D> Positions;
        public readonly ComponentDataArray<AIInput> AIInput;
    }
    private struct CameraFilter
    {
        public readonly int Length;
        public ComponentArray<CameraOperator> Cameras;
        public ComponentDataArray<Position2D> Positions;
        public ComponentArray<Transform> Transforms;
    }

    private struct DeadPlayersFilter
    {
        public readonly int Length;
        public readonly ComponentDataArray<PlayerDeath> Deaths;
        public readonly ComponentDataArray<Position2D> Positions;
    }
    private struct ScreenShakeFilter
    {
        public readonly int Length;
        public ComponentDataArray<HitLocked> HitLocked;
        public ComponentDataArray<Staggered> Staggered;
        public SubtractiveComponent<Grabbing> _grabsDontCount;
    }
    private struct TerrainHoles
    {
        public readonly int Length;
        public ComponentArray<ShakeOnImpact> blownHole;
    }
    [Inject] private EntityManager em;
    [Inject] private PlayersFilter _players;
    [Inject] private CameraFilter _camera;
    [Inject] private DeadPlayersFilter _deadPlayers;
    [Inject] private ScreenShakeFilter _toShake;
    [Inject] private TerrainHoles _toAlsoShake;

    protected override void OnUpdate()
    {
        float weight = 1f;
        float largestTW  = 0f;
        Vector2 centerPos = Vector2.zero;
        if (_camera.Length < 1) { return; }
        // Seeding the box at the camera's current position means it is never empty, even with no
        // players.
        Bounds b = new Bounds(_camera.Transforms[0].position, Vector3.zero);
        // weight is 1/N, which turns the sums below into averages.
        if (_players.Length > 0) { weight = 1f / _players.Length; }
        float maxX = float.NegativeInfinity;
        float maxY = float.NegativeInfinity;
        float minX = float.PositiveInfinity;
        float minY = float.PositiveInfinity;
        for (int i = 0; i < _players.Length; i++)//center and size camera
        {
            float2 pos = _players.Positions[i].Value;
            float tot = Vector2.Distance(pos, Vector2.zero);
            // Accumulates the average player position and the average distance from the origin.
            centerPos += (Vector2)pos * weight;
            largestTW += tot * weight;
        }
        for (int i = 0; i < _players.Length; i++)
        {
            float2 pos = _players.Positions[i].Value;
            Vector2 v = _players.Velocities[i].asVector2();
            if (em.HasComponent<HitLocked>(_players.Entities[i]))
            {
                // Hit-locked or exhausted players are framed at their current position, with no
                // lead.
                v = Vector2.zero;
            }
            if(em.HasComponent<Exhausted>(_players.Entities[i]))
            {
                v = Vector2.zero;
            }
            // Leads each player by two frames of motion, pos + v × deltaTime × 2.
            b.Encapsulate((Vector2)pos + v * Time.deltaTime * 2f);
        }
        if(_players.Length < 1)
        {
            minX = -5f;
            maxX = 5f;
            minY = -8f;
            maxY = 10f;
        }
        float maxShake = 0f;
        for (int i = 0; i < _deadPlayers.Length; i++)
        {
            float2 pos = _deadPlayers.Positions[i].Value;
            b.Encapsulate((Vector2)pos);
        }
        Vector3 screenShake = Vector3.zero;
        for (int i = 0; i < _toShake.Length; i++)
        {
            // Takes the largest HitLocked Scale among entities that are both hit-locked and
            // staggered but not grabbing.
            maxShake = math.max(maxShake, _toShake.HitLocked[i].Scale);
        }
        float realShake = 0f;
        for (int i = 0; i < _toAlsoShake.Length; i++)
        {
            if (_toAlsoShake.blownHole[i].shakeFor > 0f)
            {
                // Each terrain hole still shaking adds 0.5, so three such holes give 1.5. The
                // result is then compared with the hit-lock shake and the larger is kept.
                realShake += 0.5f;
            }
        }
        maxShake = math.max(maxShake, realShake);
        // Perlin noise picks a smoothly varying direction, and normalizing it makes the magnitude
        // ScreenShakeAmount × maxShake.
        screenShake = new Vector2(Mathf.PerlinNoise(Time.time, 1f), Mathf.PerlinNoise(1f, Time.time)).normalized * CRBootstrap.Settings.ScreenShakeAmount
            * maxShake;
        for (int i = 0; i < _camera.Length; i++)
        {
            CameraOperator cameraOp = _camera.Cameras[i];
            // With a temporary target, the camera eases toward it at zoom 1.5, and the return ends
            // OnUpdate, so any later cameras keep their old placement that frame.
            if (cameraOp.tempTarget != null) {
                _camera.Transforms[i].position = Vector3.Lerp(_camera.Transforms[i].position,
                    cameraOp.tempTarget.position + Vector3.forward * -50f, Time.unscaledDeltaTime * 10f);
                cameraOp.camera.orthographicSize = Mathf.Lerp(cameraOp.camera.orthographicSize, 1.5f, Time.unscaledDeltaTime * 10f);
                return;
            }
            Camera cam = cameraOp.camera;
            float size = cam.orthographicSize;
            float aspect = cam.aspect;
            // The target size fits the box plus a 2-unit margin; extents (8, 3) at aspect 2 give
            // max(5, 5) = 5. That target is clamped to the zoom limits, eased in at 10 × unscaled
            // delta, then clamped again.
            size =
            math.clamp(
                math.lerp(size,
                    math.clamp(
                        math.max((b.extents.x + 2f) / aspect, (b.extents.y + 2f))
                        , cameraOp.minZoom, cameraOp.maxZoom),
                        Time.unscaledDeltaTime * 10f)
                ,cameraOp.minZoom, cameraOp.maxZoom);
            // Shake shrinks as the view widens: at size 8 it is half as strong as at size 4.
            screenShake *= 4 / size;
            Vector3 targetCamPosition = new Vector3(b.center.x + screenShake.x, b.center.y + screenShake.y, -50f);
            targetCamPosition = Vector3.Lerp(_camera.Transforms[i].position, targetCamPosition, Time.unscaledDeltaTime * 5f);
            // The camera centre is kept at least half a view width (size × aspect) and half a view
            // height (size) inside the level bounds.
            targetCamPosition.x = math.clamp(targetCamPosition.x, cameraOp.bounds.min.x + size * aspect, cameraOp.bounds.max.x - size * aspect);
            targetCamPosition.y = math.clamp(targetCamPosition.y, cameraOp.bounds.min.y + size, cameraOp.bounds.max.y - size);
            // Position2D is written as well so the ECS data matches the transform.
            _camera.Positions[i] = new Position2D() { Value = new float2(targetCamPosition.x, targetCamPosition.y) };
            _camera.Transforms[i].position = targetCamPosition;
            cam.orthographicSize = size;
        }
    }
}
