using UnityEngine;

public class AutoAim : MonoBehaviour
{
    private LayerMask enemyLayer;

    private void Awake()
    {
        // Raycasts only hit colliders on the "Enemy Combat" layer.
        enemyLayer |= (1 << LayerMask.NameToLayer("Enemy Combat"));
    }

    /*
     * Calculate new enemy direction based on a target, number of RayCasts, angle of the AutoAim, and the distance of the RayCast
     * return the angle that has the first target
     */
    public Vector3 GetAutoAimDirection(Vector3 position, Vector3 direction, int numRays, float angle = 30f, float distance = 20f)
    {
        Vector3[] directions = new Vector3[numRays];

        // Rays fan out from -angle/2; with angle 60 and numRays 4 the offsets are -30, -15, 0 and
        // 15.
        float angleCalculation = -angle / 2;
        float angleIncrement = angle / numRays;

        // A direct hit or a zero angle keeps the original aim without fanning.
        if (CheckRaycast(position, direction, distance) || angle == 0)
        {
            return direction;
        }

        for (int i = 0; i < numRays; i++)
        {
            directions[i] = Quaternion.Euler(0, angleCalculation + angleIncrement * i, 0) * direction;

            if (CheckRaycast(position, directions[i], distance))
            {
                return directions[i];
            }
        }
        // With no enemy hit in any ray, the original direction is returned unchanged.
        return direction;
    }

    /*
     * Cast a ray towards the direction and checks that the target has a specific layer.
     * Return true if the Raycast finds the "Enemy Combat" layer
     */
    private bool CheckRaycast(Vector3 sourcePos, Vector3 direction, float distance)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(sourcePos, direction), out hit, distance, enemyLayer))
        {
            return true;
        }
        return false;
    }
}
