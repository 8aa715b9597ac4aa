/*
 * Places and turns an aim marker around the player and controls the marker sprite's visibility.
 * GetPosition refreshes the transform from the aim stick or, with no stick input, from the
 * player's movement, then returns the aim point's world position.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class PlayerControllerAim : MonoBehaviour
{
    private InputManager inputManager;

    public SpriteRenderer sprite;

    public Transform aim;

    private void Awake() {
        inputManager = AppController.Instance.GetInputManager();
    }

    public Vector3 GetPosition(PlayerBehaviour player) {
        UpdateTransform(player);
        return aim.transform.position;
    }

    private void UpdateTransform(PlayerBehaviour player) {
        // While the Game input map is disabled nothing moves, so GetPosition returns wherever the
        // aim transform already is.
        if(player != null && AppController.Instance.GetInputManager().IsInputMapEnabled("Game")) {
            HideControllerAim();
            transform.position = player.transform.position;

            Vector2 input = inputManager.GetInputMap("Game").FindAction("Aim", false).ReadValue<Vector2>();
            Vector3 dir;
            if(input != Vector2.zero) {
                // Stick input is mapped onto the camera's up and right axes and flattened, so the
                // aim lies on the ground plane.
                dir = Camera.main.transform.up.normalized * input.y + Camera.main.transform.right.normalized * input.x;
                dir.y = 0f;
            }else {
                dir = player.GetMovement();
            }
            if(dir != Vector3.zero) {
                Quaternion lookAt = Quaternion.LookRotation(dir, Vector3.up);
                // RotateTowards with a zero step returns its first argument, so the rotation is
                // set straight to lookAt.
                transform.rotation = Quaternion.RotateTowards(lookAt, transform.rotation, 0);
            }
        }
    }

    private void HideControllerAim() {
        Color c = sprite.color;
        // Alpha 0 or 1 with the aim stick idle drops to half; any alpha strictly between 0 and 1
        // rises to full once the stick moves.
        if(sprite.color.a == 0f || sprite.color.a == 1f) {
            if(Input.GetAxis("Aim Horizontal") == 0f && Input.GetAxis("Aim Vertical") == 0f)
                c.a = 0.5f;
        }else if(sprite.color.a < 1f) {
            if(Input.GetAxis("Aim Horizontal") != 0f || Input.GetAxis("Aim Vertical") != 0f)
                c.a = 1f;
        }
        sprite.color = c;
    }

    public void Activate() {
        if(AppController.Instance.GetCurrentScene() == Scene.Run) {
            // Only a fully hidden sprite is shown here, so a dimmed 0.5 marker keeps its alpha.
            if(sprite.color.a == 0f && AppController.Instance.GetInputManager().IsInputMapEnabled("Game")) {
                Color c = sprite.color;
                c.a = 1f;
                sprite.color = c;
            }
        }
    }

    public void Deactivate() {
        if(sprite != null && sprite.color.a > 0f) {
            Color c = sprite.color;
            c.a = 0f;
            sprite.color = c;
        }
    }
}
