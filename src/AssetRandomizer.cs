/*
 * Acts on every direct child of this object. Randomize can give each child one random uniform
 * scale and random whole-degree rotations on the chosen local axes. SetName copies the serialized
 * string onto every child's name, and Reset restores unit scale and zero rotation. The three
 * methods share no state and can be called in any order.
 */
using UnityEngine;

public class AssetRandomizer : MonoBehaviour
{
    [SerializeField]
    private float minScale = 1;
    [SerializeField]
    private float maxScale = 1;
    [SerializeField]
    private bool randomizeScale;
    [SerializeField]
    private bool randomizeXRotation;
    [SerializeField]
    private bool randomizeYRotation;
    [SerializeField]
    private bool randomizeZRotation;
    [SerializeField]
    private string name;

    public void Randomize()
    {
        foreach (Transform child in transform)
        {
            if (randomizeScale)
            {
                // This is the float overload, so both ends are inclusive; with the defaults of 1
                // and 1, every child gets scale 1.
                float scale = Random.Range(minScale, maxScale);
                child.localScale = (Vector3.one) * scale;
            }

            // Axes that are not randomized keep the child's current local angle, so only the
            // chosen axes change.
            float newXProp = child.localEulerAngles.x;
            float newYProp = child.localEulerAngles.y;
            float newZProp = child.localEulerAngles.z;
          
            if (randomizeXRotation)
            {
                // This is the integer overload, so the result is a whole number from 0 to 359,
                // because the upper bound is exclusive.
                newXProp = Random.Range(0, 360);
            }
            if (randomizeYRotation)
            {
                newYProp = Random.Range(0, 360);
            }
            if (randomizeZRotation)
            {
                newZProp = Random.Range(0, 360);
            }

            child.localEulerAngles = new Vector3(newXProp, newYProp, newZProp);

        }
    }

    public void SetName()
    {
        foreach(Transform child in transform)
        {
            child.name = name;
        }
    }

    public void Reset()
    {
        foreach (Transform child in transform)
        {
            child.localScale = Vector3.one;
            child.localEulerAngles = Vector3.zero;
        }
    }
}
