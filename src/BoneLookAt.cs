/*
 * Turns this transform toward a target in the horizontal plane only, then subtracts a fixed Euler
 * offset.
 */
using UnityEngine;

public class BoneLookAt : MonoBehaviour
{
    public Vector3 forceTarget;
    public Vector3 offset;
    
    public void LookAtXZ(Vector3 target)
    {
        Vector3 globalHeight = transform.position;
        // Using this object's own height for the target keeps LookAt from tilting up or down.
        Vector3 xzTarget = new Vector3(target.x, globalHeight.y, target.z) ;
        transform.LookAt(xzTarget);
        transform.eulerAngles = transform.eulerAngles - offset;
    }

    public Vector3 GetForward()
    {
        return transform.forward;
    }

}
