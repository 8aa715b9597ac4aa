/*
 * Dialog NPC that deactivates itself after base setup whenever the game stage is Tutorial.
 */
using Dorradex.Managers;

public class NPC : InteractiveDialog
{
    protected override void Start()
    {
        base.Start();

        if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Tutorial)
        {
            gameObject.SetActive(false);
        }
    }
}
