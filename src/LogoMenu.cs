/*
 * Shows the logo scene and, after three seconds, loads the start scene.
 */
using Dorradex.Managers;
using UnityEngine;

public class LogoMenu : MonoBehaviour
{
    void Start()
    {
        // Invoke finds StartMenu by its name, so renaming the method stops the delayed load.
        Invoke("StartMenu", 3f);
    }

    void StartMenu()
    {
        AppController.Instance.Load(Scene.Start, false);
    }
}
