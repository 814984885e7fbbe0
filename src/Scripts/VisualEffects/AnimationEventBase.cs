using UnityEngine;

/// <summary>
/// Base class for animation events.
/// </summary>
public abstract class AnimationEventBase : MonoBehaviour
{}
