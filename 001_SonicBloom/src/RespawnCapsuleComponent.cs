/*
 * Marker component that lets RespawnCapsuleSystem pick out respawn capsule entities.
 */
using UnityEngine;

public class RespawnCapsuleComponent : MonoBehaviour
{

}
