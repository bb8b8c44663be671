using UnityEngine;
using Unity.Entities;

/// <summary>
/// The avatar's colour and outline colour.
/// </summary>
[System.Serializable]
public struct PlayerColor : IComponentData {
	public Color Value;
	public Color OutlineValue;
}
