/*
 * Draws a jittering line between two transforms. Once per update period it sets the LineRenderer's
 * point count from the distance between the ends, lays the points evenly along the straight
 * segment, then shifts every interior point by a random offset. The three steps must run in that
 * order: the spacing uses the new count, and the jitter starts from the straight positions.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightningLine : MonoBehaviour{
	[SerializeField] LineRenderer line;

	[SerializeField] Transform startPoint;
	[SerializeField] Transform endPoint;
    float currTime;

	[Header("CONFIG")]
	[SerializeField] bool active;
	[SerializeField] float udpateTime = 0.2f;
	[SerializeField] int pointsByDistance;
	[SerializeField] Vector2 waveRange = new Vector3(1, 2);

    void OnEnable(){
        UpdateNodesBasedOnDistance();
    }

    void Update(){
        if (!active){ return; }
        // currTime counts down, so the line is rebuilt once per udpateTime period instead of every
        // frame.
        currTime -= Time.deltaTime;
        if (currTime < 0){
            currTime = udpateTime;
            UpdateNodesBasedOnDistance();
            UpdateEdges();
            ApplyLightningEffect();
        }
    }

    void UpdateNodesBasedOnDistance(){
        float dist = Vector3.Distance(endPoint.position, startPoint.position);
        // With pointsByDistance 2 and a distance of 5.7, the cast gives 5 and integer division
        // gives 2, so there are 4 points. pointsByDistance must be above zero, or the division
        // throws.
        int points = 2 + ((int)dist) / pointsByDistance;

        line.positionCount = points;
    }

    void UpdateEdges(){
        Vector3 diff = endPoint.localPosition - startPoint.localPosition;
        // This is the fraction of the segment between neighbouring points: with 4 points it is
        // 1/3, so point i sits i/3 of the way along.
        float ptsSize = 1f / (line.positionCount - 1f);

        line.SetPosition(0, startPoint.localPosition);
        line.SetPosition(line.positionCount - 1, endPoint.localPosition);

        for (int i = 1; i < line.positionCount-1; i++){
            line.SetPosition(i, startPoint.localPosition + (diff.normalized * diff.magnitude * (i * ptsSize)));
        }
    }

    void ApplyLightningEffect(){
        for (int i = 1; i < line.positionCount - 1; i++){
            // The end points are left alone so the bolt stays attached to both transforms.
            line.SetPosition(i, line.GetPosition(i) + (Random.insideUnitSphere * Random.Range(waveRange.x, waveRange.y)));
        }
    }
    public void SetStartPoint(Transform newStart){
        startPoint = newStart;
    }
    /// <summary>
    /// This moves the existing start transform rather than replacing it.
    /// </summary>
    public void SetStartPoint(Vector3 newStart){
        startPoint.position = newStart;
    }
    public void SetEndPoint(Transform newEnd){
        endPoint = newEnd;
    }

    public void SetEndPoint(Vector3 newEnd){
        endPoint.position = newEnd;
    }
}
