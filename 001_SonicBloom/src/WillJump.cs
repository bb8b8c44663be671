using Unity.Entities;

/// <summary>
/// About to jump.
/// </summary>
[System.Serializable]
public struct WillJump : IComponentData { }
