using UnityEngine;

/// <summary>
/// The robot jailed in the W1 quest 04 room; the room hides it once quest 4 is completed.
/// </summary>
public class PrisionerRobot : MonoBehaviour
{
}
