using UnityEngine;

public class SlasherAnimationEvents : MonoBehaviour
{   
    [SerializeField] private Slasher owner;
 
 
/// <summary>
/// Functions called from the animations events depending on the current anim
/// </summary>
    public void Attack() { owner.Attack(); }
 
    public void EndAttack() { owner.EndAttack(); }
 
    public void Deflect() { owner.Deflect(); }
 
    public void EndDeflect() { owner.EndDeflect(); }
 
    public void LockForward() { owner.SetCanRotate(false); }
 
    public void UnlockForward() { owner.SetCanRotate(true); }

    public void EndSpawn() { owner.EndSpawn(); }
}
