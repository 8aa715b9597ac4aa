/*
 * Every frame, swaps this Image's sprite between the controller art and the keyboard art,
 * depending on whether the input manager reports a controller in use.
 */
using UnityEngine;
using Dorradex.Managers;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIControls : MonoBehaviour
{
    private Image image;
    public Sprite keyboard;
    public Sprite controller;
    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
         if (AppController.Instance.GetInputManager().UsingController())
        {
            image.sprite = controller;
        } else
        {
            image.sprite = keyboard;
        }
    }
}
