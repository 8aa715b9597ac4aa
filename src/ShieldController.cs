/*
 * Moves and scales the shield to the requested spot. For a positive duration it plays the start
 * feedback, waits that many seconds, then plays the end feedback. Otherwise it only places the
 * shield, and callers trigger the feedbacks themselves.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.Feedbacks;

public class ShieldController : MonoBehaviour{
    [SerializeField] MMFeedbacks startShield;
    [SerializeField] MMFeedbacks endShield;
    [SerializeField] Collider deflector;


    public void DeployShield(float size, Vector3 location, float duration = -1){
        transform.position = location; //the shield is the child!
        transform.localScale = Vector3.one * size;

        if(duration > 0){
            StartCoroutine(StartShield(duration));
        }
    }

    IEnumerator StartShield(float time){
        startShield.PlayFeedbacks();
        yield return new WaitForSeconds(time);
        StopOnDemand();
    }

    public void StopOnDemand() {
        endShield.PlayFeedbacks();
    }

    public Collider GetCollider(){
        return deflector;
    }
}
