/*
 * Draws an editor gizmo preview of a cubic Bezier curve from four control Transforms: spheres
 * sampled along the curve plus the two handle lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawBezierCurve : MonoBehaviour
{
    [SerializeField] private List<Transform> controlPoints;

    private Vector3 gizmosPosition;

    /// <summary>
    /// Needs at least four control points; only the first four are used.
    /// </summary>
    void OnDrawGizmos()
    {
        for (float t = 0; t <= 1; t += 0.05f)
        {
            // Cubic Bernstein form: at t = 0 the point is controlPoints[0] and at t = 1 it is
            // controlPoints[3], while points 1 and 2 pull the curve without lying on it.
            gizmosPosition = Mathf.Pow(1 - t, 3) * controlPoints[0].position +
                3 * Mathf.Pow(1 - t, 2) * t * controlPoints[1].position +
                3 * (1 - t) * Mathf.Pow(t, 2) * controlPoints[2].position +
                Mathf.Pow(t, 3) * controlPoints[3].position;
            Gizmos.DrawSphere(gizmosPosition, 0.8f);
        }

        // The handle lines drop z to 0, so they are drawn in the XY plane.
        Gizmos.DrawLine(new Vector3(controlPoints[0].position.x, controlPoints[0].position.y), new Vector3(controlPoints[1].position.x, controlPoints[1].position.y));
        Gizmos.DrawLine(new Vector3(controlPoints[2].position.x, controlPoints[2].position.y), new Vector3(controlPoints[3].position.x, controlPoints[3].position.y));
    }
}
