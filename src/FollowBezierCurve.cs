/*
 * Moves this object along a cubic Bezier curve whose four control points are the first four
 * children of routeParent, captured once by InitializeRoute. StartMovement raises a flag that
 * FixedUpdate turns into one coroutine pass from the start of the curve to its end. While loop is
 * true, each finished pass raises the flag again, so the curve repeats; otherwise the parent
 * object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FollowBezierCurve : MonoBehaviour
{
    [SerializeField] private Transform routeParent;

    private List<Vector3> route = new List<Vector3>();
    private Vector3 objectPosition;
    private float speed;
    private bool movementCoroutine;
    private bool loop = true;

    private void Awake()
    {
    }

    private void FixedUpdate()
    {
        if (movementCoroutine)
        {
            MoveThroughRoute();
        }
    }

    public void InitializeRoute(float newSpeed)
    {
        // Reads exactly four children, so routeParent needs at least four; calling this again
        // appends more points, but only the first four are ever used.
        for (int i = 0; i < 4; i++)
        {
            route.Add(routeParent.GetChild(i).position);
        }
        speed = newSpeed;
    }

    public void StartMovement()
    {
        movementCoroutine = true;
    }

    private void MoveThroughRoute()
    {
        StartCoroutine(MoveThroughRouteCoroutine());
    }

    private IEnumerator MoveThroughRouteCoroutine()
    {
        float tParam = 0f;
        // Clearing the flag at once stops FixedUpdate from starting a second, overlapping pass.
        movementCoroutine = false;

        while (tParam < 1f)
        {
            // speed is the fraction of the curve covered per second: at speed 0.5 a pass takes
            // about two seconds.
            tParam += Time.deltaTime * speed;

            // Cubic Bernstein form: at t = 0 this is route[0] and at t = 1 it is route[3], while
            // route[1] and route[2] bend the path without being passed through.
            objectPosition = Mathf.Pow(1f - tParam, 3f) * route[0]
                + 3f * Mathf.Pow(1f - tParam, 2f) * tParam * route[1]
                + 3f * (1f - tParam) * Mathf.Pow(tParam, 2f) * route[2]
                + Mathf.Pow(tParam, 3f) * route[3];

            transform.position = objectPosition;
            yield return new WaitForEndOfFrame();
        }

        if (loop)
        {
            movementCoroutine = true;
        }
        else
        {
            transform.parent.gameObject.SetActive(false);
        }
    }
}
