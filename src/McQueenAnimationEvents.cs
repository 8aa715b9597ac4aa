/*
 * Forwards each animation event to the linked McQueen, so bullets spawn on the frames that carry
 * those events. The right slash fires deflectable bullets and the left slash fires non-deflectable
 * ones.
 */
using UnityEngine;

public class McQueenAnimationEvents : MonoBehaviour
{
    [SerializeField] private McQueen owner;

    private void EndSpawnEvent()
    {
        owner.EndSpawn();
    }

    private void StartSpinEvent()
    {
        owner.StartSpin();
    }

    private void RightSlashEvent()
    {
        owner.Slash(true);
    }

    private void LeftSlashEvent()
    {
        owner.Slash(false);
    }

    private void StabEvent()
    {
        owner.ShootArrow();
    }

    private void RangeHitEvent()
    {
        owner.RangeHit();
    }

    private void PixelWallEvent()
    {
        owner.PixelWall();
    }

    private void LandEvent()
    {
        owner.Land();
    }

    private void ShootBounceBallEvent()
    {
        owner.ShootBouncingBall();
    }
}
