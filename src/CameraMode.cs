/// <summary>
/// Behaviour of the level camera.
/// </summary>
public enum CameraMode
{
    Follow
}
