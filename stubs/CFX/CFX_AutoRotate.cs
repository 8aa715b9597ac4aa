// Stand-in for Cartoon FX (CFX_AutoRotate): turns its transform at a set speed each frame.
using UnityEngine;

/// <summary>
/// Rotates its transform every frame by rotation (degrees per second on each local axis).
/// </summary>
public class CFX_AutoRotate : MonoBehaviour
{
    public Vector3 rotation;

    private void Update()
    {
        transform.Rotate(rotation.x * Time.deltaTime, rotation.y * Time.deltaTime, rotation.z * Time.deltaTime);
    }
}
