/*
 * Drives a fixed, linear tutorial as a state machine over TutorialStage. Each stage unlocks player
 * abilities, spawns its enemies or pickups and shows localized instructions on a panel; event-bus
 * handlers then count the required actions and call GoNextTutorial, which activates the next enum
 * value. Activation runs as a coroutine that, for every stage except combat1, blocks input, fades
 * out, teleports the player to the origin, clears particles and fades back in. The shared counter
 * is reset on each activation and reused by whichever stage is current. Entering the exit trigger,
 * or the dev V key, ends the run through FinishTutorial.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialManager : MonoBehaviour
{
    private AppController app;
    private IEventBus eventBus;

    /// <summary>
    /// Per-step UI data: the input interaction shown by instructionKey plus the localization keys
    /// fed to the title and description texts.
    /// </summary>
    [System.Serializable]
    public struct TutorialRequirement
    {
        public InputInteraction interaction;
        public string titleKey;
        public string textKey;
    }

    /// <summary>
    /// Declaration order is the play order, because GoNextTutorial activates stage + 1; inserting
    /// or reordering members changes the sequence. no_stage has no case in the activation switch,
    /// so it only marks that no stage is running.
    /// </summary>
    public enum TutorialStage
    {
        movement,
        dash,
        deflect,
        nonDeflect,
        deflectAura,
        attack,
        deflectBoomerang,
        active,
        skill,
        alteration,
        combat1,
        combat2,
        combat3,
        exit,
        no_stage
    }
    /// <summary>
    /// Starts at no_stage so every event handler ignores events until Start activates movement.
    /// </summary>
    TutorialStage stage = TutorialStage.no_stage;

    [Header("MOVEMENT")]
    [SerializeField] List<Collider> movementPoints;

    [Header("DASH")]
    [SerializeField] private int timesToDash;

    [Header("DEFLECT")]
    [SerializeField] private int timesToDeflect;

    [Header("DEFLECT AURA")]
    [SerializeField] private int timesToDeflectAura;
    [SerializeField] List<DamageSource> bombsDS;

    [Header("DEFLECT BOOMERANG")]
    [SerializeField] private int timesToDeflectBoomerang;

    [Header("SKILL")]
    [SerializeField] List<GameObject> skills;

    [Header("COMBAT 1")]
    [SerializeField] List<EnemyBehaviour> enemiesCombat1;

    [Header("COMBAT 2")]
    [SerializeField] List<EnemyBehaviour> enemiesCombat2;

    /// <summary>
    /// The third combat list also supplies the single enemies of earlier stages: index 0 for
    /// deflect, 1 for nonDeflect and 2 for the attack dummy, so it needs at least three entries.
    /// </summary>
    [Header("COMBAT 3")]
    [SerializeField] List<EnemyBehaviour> enemiesCombat3;

    [Header("PANEL")]
    [SerializeField] CanvasGroup panel;
    /// <summary>
    /// Text fields driven by the current stage's TutorialRequirement keys; instructionCounter holds
    /// rich text showing progress toward the stage goal.
    /// </summary>
    [SerializeField] Localization.LocalizeTM instructionTitle;
    [SerializeField] Localization.LocalizeTM instructionDescription;
    [SerializeField] TextMeshProUGUI instructionCounter;
    [SerializeField] UIShowKey instructionKey;
    [SerializeField] GameObject moveKeys;

    [Header("UI")]
    [SerializeField] TutorialRequirement movementR;
    [SerializeField] TutorialRequirement dashR;
    [SerializeField] TutorialRequirement deflectR;
    [SerializeField] TutorialRequirement nonDeflectR;
    [SerializeField] TutorialRequirement deflectAuraR;
    [SerializeField] TutorialRequirement attackR;
    [SerializeField] TutorialRequirement deflectBoomerangR;
    [SerializeField] TutorialRequirement activeR;
    [SerializeField] TutorialRequirement mutationPickR;
    [SerializeField] TutorialRequirement mutationPlaceR;
    [SerializeField] TutorialRequirement alterationPickR;
    [SerializeField] TutorialRequirement alterationPlaceR;
    [SerializeField] TutorialRequirement escTableR;
    [SerializeField] TutorialRequirement combatR;
    [SerializeField] TutorialRequirement endR;

    /// <summary>
    /// Progress within the current stage: movement points passed, dashes, parries or enemy kills;
    /// set back to 0 each time a stage activates.
    /// </summary>
    private int counter = 0;

    /// <summary>
    /// Flipped on every enemy projectile in the nonDeflect stage, so shots alternate between
    /// deflectable and not, starting with non-deflectable since false is passed first.
    /// </summary>
    private bool nonDeflectable = false;
    /// <summary>
    /// Set when a DNA piece is placed during skill or alteration; the advance waits for the next
    /// unpause and then clears it.
    /// </summary>
    private bool piecePlaced = false;
    /// <summary>
    /// Remembers whether instructionKey was visible before it was hidden for a pause or a DNA
    /// piece, so OnGameUnpaused can restore it.
    /// </summary>
    private bool prevActionKeyEnable = false;

    /// <summary>
    /// Subscribes in Awake so handlers exist before Start's first activation; each subscription has
    /// a matching Unsubscribe in OnDestroy, and adding a handler means adding it to both.
    /// </summary>
    private void Awake()
    {
        app = AppController.Instance;
        eventBus = app.GetEventManager();

        // SUBSCRIPTIONS
        eventBus.Subscribe<OnPlayerDash>(OnPlayerDash);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Subscribe<OnGamePaused>(OnGamePaused);
        eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Subscribe<OnDnaPieceCreated>(OnDnaPieceCreated);
        eventBus.Subscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventBus.Subscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
        eventBus.Subscribe<OnProjectileShot>(OnProjectileShot);
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);
        eventBus.Subscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Hides the HUD for the early stages; the attack stage turns it back on.
        RunManager.Instance.GetUIManager().GetHudCanvasGroup().alpha = 0.0f;
        ActivateTutorial(TutorialStage.movement);
    }

    private void OnDestroy()
    {
        // SUBSCRIPTIONS
        eventBus.Unsubscribe<OnPlayerDash>(OnPlayerDash);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
        eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
        eventBus.Unsubscribe<OnDnaPieceCreated>(OnDnaPieceCreated);
        eventBus.Unsubscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        eventBus.Unsubscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
        eventBus.Unsubscribe<OnProjectileShot>(OnProjectileShot);
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        eventBus.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
    }

    // Update is called once per frame
    void Update()
    {
        // Dev shortcut that skips straight to the end of the tutorial, only when dev keys are
        // enabled.
        if (AppController.Instance.GetDevKeys().DevKeysEnabled() && Input.GetKeyDown(KeyCode.V))
        {
            FinishTutorial();
        }
    }

    /// <summary>
    /// Each player entry in the movement stage is taken as reaching the currently active point, and
    /// in the exit stage as reaching the exit; other stages ignore it.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        //If collides with the player
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            //Next movement point
            if (stage == TutorialStage.movement)
            {
                // Points are shown one at a time: the reached one is hidden and the next enabled,
                // so with three points the stage advances on the third entry, when counter becomes
                // 3.
                movementPoints[counter].gameObject.SetActive(false);
                counter++;

                if (counter < movementPoints.Count)
                {
                    movementPoints[counter].gameObject.SetActive(true);
                }
                else
                {
                    GoNextTutorial();
                }
            }
            else if (stage == TutorialStage.exit)
            {
                FinishTutorial();
            }
        }
    }

    /// <summary>
    /// Hides the tutorial UI, records completion in progression, turns off all input and player
    /// motion, then ends the run as a success via FinishRun(true).
    /// </summary>
    private void FinishTutorial()
    {
        panel.alpha = 0;
        instructionKey.gameObject.SetActive(false);
        moveKeys.SetActive(false);

        AppController.Instance.GetProgressionManager().CompleteTutorial();
        AppController.Instance.GetInputManager().SwitchInputMap("None", disableAllInputFirst: true);
        RunManager.Instance.GetActivePlayer().StopMovement();
        RunManager.Instance.FinishRun(true);
    }

    private void ActivateTutorial(TutorialStage newStage)
    {
        StartCoroutine(ActivateTutorialCoroutine(newStage));
    }

    /// <summary>
    /// The code before the first yield runs synchronously inside StartCoroutine, so stage and
    /// counter change immediately; an event arriving during the fade is already judged against the
    /// new stage.
    /// </summary>
    private System.Collections.IEnumerator ActivateTutorialCoroutine(TutorialStage newStage)
    {
        stage = newStage;
        counter = 0;
        ResetTutorialUI();

        //Does not move player on these stages
        if (stage != TutorialStage.combat1)
        {
            // Only combat1 skips this reset, so it starts where alteration left the player. Input
            // is switched off first so the player cannot act during the fade and teleport, then
            // restored to the Game map at the end.
            app.GetInputManager().SwitchInputMap("None", disableAllInputFirst: true);

            //Fade to black so the player does not see the teleportation
            app.FadeToBlack(1, 0);

            //Stop player movement
            RunManager.Instance.GetActivePlayer().SetCanMove(false);
            RunManager.Instance.GetActivePlayer().StopMovement();

            //Wait a bit
            yield return new WaitForSecondsRealtime(1);

            //Move player to the start
            RunManager.Instance.GetActivePlayer().SetPosition(new Vector3(0, 0, 0));

            //Stop all particles in the game
            RunManager.Instance.GetParticleManager().StopAllParticleSystems();

            //Wait a bit
            yield return new WaitForSecondsRealtime(0.5f);

            //Player can move
            RunManager.Instance.GetActivePlayer().SetCanMove(true);

            //Fade to unblack so the player can see again
            app.FadeToBlack(0, 0);

            // The Game map returns only after the fade back in, about 1.5 real seconds after
            // activation from the 1 s and 0.5 s waits, which use unscaled time.
            app.GetInputManager().SwitchInputMap("Game", disableAllInputFirst: true);
        }

        switch (stage)
        {
            case TutorialStage.movement:
                ActivateMoveTutorial();
                break;

            case TutorialStage.dash:
                ActivateDashTutorial();
                break;

            case TutorialStage.deflect:
                ActivateDeflectTutorial();
                break;

            case TutorialStage.nonDeflect:
                ActivateNonDeflectTutorial();
                break;

            case TutorialStage.deflectAura:
                ActivateDeflectAuraTutorial();
                break;

            case TutorialStage.attack:
                ActivateAttackTutorial();
                break;

            case TutorialStage.deflectBoomerang:
                ActivateDeflectBoomerangTutorial();
                break;

            case TutorialStage.active:
                ActivateActiveTutorial();
                break;

            case TutorialStage.skill:
                ActivateSkillTutorial();
                break;

            case TutorialStage.alteration:
                ActivateAlterationTutorial();
                break;

            case TutorialStage.combat1:
                ActivateCombat(enemiesCombat1);
                break;

            case TutorialStage.combat2:
                ActivateCombat(enemiesCombat2);
                break;

            case TutorialStage.combat3:
                ActivateCombat(enemiesCombat3);
                break;

            case TutorialStage.exit:
                ActivateExitTutorial();
                break;
        }
    }

    /// <summary>
    /// Strips every ability except walking and makes the player invulnerable, so later stages
    /// unlock abilities one at a time.
    /// </summary>
    private void ActivateMoveTutorial()
    {
        //Deactivate all abilities
        PlayerBehaviour playerBehaviour = RunManager.Instance.GetActivePlayer();
        playerBehaviour.SetCanAttack(false);
        playerBehaviour.SetCanDeflect(false);
        playerBehaviour.SetCanDash(false);
        playerBehaviour.SetGodMode(true);
        playerBehaviour.SetCanUseActive(false);

        //Enable first movement point
        movementPoints[0].gameObject.SetActive(true);

        //Init UI
        instructionTitle.SetLocalizationKey(movementR.titleKey);
        instructionDescription.SetLocalizationKey(movementR.textKey);
        instructionKey.SetCanvas(true);
        instructionKey.SetNewInteraction(movementR.interaction);
        // The on-screen move keys graphic is for keyboard players only; OnInputChanged and
        // OnGameUnpaused keep it in step with the current device during this stage.
        if (!AppController.Instance.GetInputManager().UsingController())
        {
            moveKeys.SetActive(true);
        }

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateDashTutorial()
    {
        //Allow dash
        RunManager.Instance.GetActivePlayer().SetCanDash(true);

        //Deactivate move keys panel
        moveKeys.SetActive(false);

        //Init UI
        instructionKey.SetNewInteraction(dashR.interaction);
        instructionTitle.SetLocalizationKey(dashR.titleKey);
        instructionDescription.SetLocalizationKey(dashR.textKey);
        // Example: counter 1 and timesToDash 3 give "1<color=#FFFFFF> / 3</color>", TextMeshPro
        // rich text where only the " / 3" part is forced white.
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDash.ToString() + "</color>";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateDeflectTutorial()
    {
        //Allow deflect
        RunManager.Instance.GetActivePlayer().SetCanMove(false);
        RunManager.Instance.GetActivePlayer().SetCanDeflect(true);

        //Init a deflectable enemy
        enemiesCombat3[0].Init();
        // The enemy stands still but shoots, giving projectiles to parry.
        enemiesCombat3[0].SetCanMove(false);
        enemiesCombat3[0].SetCanAttack(true);

        //Give enemy godmode so that it does not die when parrying
        enemiesCombat3[0].SetGodMode(true);

        //Init UI
        instructionKey.SetNewInteraction(deflectR.interaction);
        instructionTitle.SetLocalizationKey(deflectR.titleKey);
        instructionDescription.SetLocalizationKey(deflectR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflect.ToString() + "</color>";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateNonDeflectTutorial()
    {
        //Allow deflect
        RunManager.Instance.GetActivePlayer().SetCanMove(false);
        RunManager.Instance.GetActivePlayer().SetCanDeflect(true);

        //Init an enemy with non deflectable projectiles
        enemiesCombat3[1].Init();
        enemiesCombat3[1].SetCanMove(false);
        enemiesCombat3[1].SetCanAttack(true);

        //Give enemy godmode so that it does not die when parrying
        enemiesCombat3[1].SetGodMode(true);

        //Deactivate player move
        RunManager.Instance.GetActivePlayer().SetCanMove(false);

        //Init UI
        instructionKey.SetNewInteraction(deflectR.interaction);
        instructionTitle.SetLocalizationKey(nonDeflectR.titleKey);
        instructionDescription.SetLocalizationKey(nonDeflectR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflect.ToString() + "</color>";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateDeflectAuraTutorial()
    {
        //Spawn a bomb enemy
        foreach (DamageSource ds in bombsDS)
        {
            // Each bomb is enabled in place; progress is counted by parries against
            // timesToDeflectAura.
            ds.gameObject.SetActive(true);
        }

        //Init UI
        instructionKey.SetNewInteraction(deflectAuraR.interaction);
        instructionTitle.SetLocalizationKey(deflectAuraR.titleKey);
        instructionDescription.SetLocalizationKey(deflectAuraR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflectAura.ToString() + "</color>";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateAttackTutorial()
    {
        //Allow attack
        RunManager.Instance.GetActivePlayer().SetCanDeflect(false);
        RunManager.Instance.GetActivePlayer().SetCanAttack(true);

        //Activate hud
        RunManager.Instance.GetUIManager().GetHudCanvasGroup().alpha = 1.0f;

        //Spawn a target dummy
        enemiesCombat3[2].Init();
        enemiesCombat3[2].SetCanMove(false);
        enemiesCombat3[2].SetCanAttack(false);

        //Disable godmode
        enemiesCombat3[2].SetGodMode(false);

        //Init UI
        instructionKey.SetNewInteraction(attackR.interaction);
        instructionTitle.SetLocalizationKey(attackR.titleKey);
        instructionDescription.SetLocalizationKey(attackR.textKey);
        instructionCounter.text = "";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateDeflectBoomerangTutorial()
    {
        //Allow parry for boomerang
        RunManager.Instance.GetActivePlayer().SetCanDeflect(true);

        //Init UI
        instructionKey.SetNewInteraction(deflectBoomerangR.interaction);
        instructionTitle.SetLocalizationKey(deflectBoomerangR.titleKey);
        instructionDescription.SetLocalizationKey(deflectBoomerangR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflectBoomerang.ToString() + "</color>";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateActiveTutorial()
    {
        //Allow active
        RunManager.Instance.GetActivePlayer().SetCanUseActive(true);

        //Fill active charges so it does not need to be charged
        RunManager.Instance.GetActivePlayer().IncreaseAllActiveCharges();

        //Init UI
        instructionKey.SetNewInteraction(activeR.interaction);
        instructionTitle.SetLocalizationKey(activeR.titleKey);
        instructionDescription.SetLocalizationKey(activeR.textKey);
        instructionCounter.text = "";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateSkillTutorial()
    {
        //Disallow active to showcase mutation choice
        RunManager.Instance.GetActivePlayer().SetCanUseActive(false);

        //Spawn mutation choices
        foreach (GameObject gm in skills)
        {
            gm.SetActive(true);
        }

        //Deactivate action key
        instructionKey.gameObject.SetActive(false);

        //Init UI
        instructionTitle.SetLocalizationKey(mutationPickR.titleKey);
        instructionDescription.SetLocalizationKey(mutationPickR.textKey);
        instructionCounter.text = "";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ActivateAlterationTutorial()
    {
        //Deactivate action key
        instructionKey.gameObject.SetActive(false);

        //Init UI
        instructionTitle.SetLocalizationKey(alterationPickR.titleKey);
        instructionDescription.SetLocalizationKey(alterationPickR.textKey);
        instructionCounter.text = "";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    /// <summary>
    /// Shared by all three combat stages; the counter shows 0 out of enemies.Count because
    /// activation reset it.
    /// </summary>
    private void ActivateCombat(List<EnemyBehaviour> enemies)
    {
        //Allow active
        RunManager.Instance.GetActivePlayer().SetCanUseActive(true);

        //Init UI
        instructionTitle.SetLocalizationKey(combatR.titleKey);
        instructionDescription.SetLocalizationKey(combatR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + enemies.Count.ToString() + "</color>";

        //Spawn enemies
        for (int i = 0; i < enemies.Count; i++)
        {
            // In combat3 this re-inits the enemies used singly in earlier stages; movement, attack
            // and god mode are set explicitly after Init for every enemy.
            enemies[i].Init();
            enemies[i].SetCanMove(true);
            enemies[i].SetCanAttack(true);

            //Disable godmode
            enemies[i].SetGodMode(false);
        }

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    /// <summary>
    /// Counts one kill and refreshes the combat text; on reaching combatCount it disables the
    /// player's active, cast to Eradicator, and moves on. Returns whether the stage ended.
    /// </summary>
    private bool CheckCombat(int combatCount)
    {
        counter++;
        instructionTitle.SetLocalizationKey(combatR.titleKey);
        instructionDescription.SetLocalizationKey(combatR.textKey);
        instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + combatCount.ToString() + "</color>";

        // Equality, not >=, means kills beyond combatCount do nothing; combatCount must equal the
        // size of the matching enemy list for the displayed target and the real goal to agree.
        if (counter == combatCount)
        {
            ((Eradicator)RunManager.Instance.GetActivePlayer()).DisableActive();
            GoNextTutorial();
            return true;
        }

        return false;
    }

    private void ActivateExitTutorial()
    {
        //Spawn the exit
        movementPoints[0].gameObject.SetActive(true);

        //Init UI
        instructionTitle.SetLocalizationKey(endR.titleKey);
        instructionDescription.SetLocalizationKey(endR.textKey);
        instructionCounter.text = "";

        //Show panel
        app.FadeScreen(panel, 1, 0.1f, 0);
    }

    private void ResetTutorialUI()
    {
        // Fades the panel out at the start of every activation; each Activate method fades it back
        // in.
        app.FadeScreen(panel, 0, 0.1f, 0, true);
    }

    #region Messages

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        if (stage == TutorialStage.dash)
        {
            counter++;
            instructionTitle.SetLocalizationKey(dashR.titleKey);
            instructionDescription.SetLocalizationKey(dashR.textKey);
            instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDash.ToString() + "</color>";

            // Advance is delayed half a second via Invoke; extra dashes during the delay push
            // counter past timesToDash, so the equality check does not schedule it twice.
            if (counter == timesToDash)
            {
                Invoke("GoNextTutorial", 0.5f);
            }
        }
    }

    private void GoNextTutorial()
    {
        // Relies on enum order: stage + 1 is the next declared TutorialStage, e.g. dash + 1 is
        // deflect.
        ActivateTutorial(stage + 1);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        //If attack stage target dead go to next stage
        if (stage == TutorialStage.attack)
        {
            GoNextTutorial();
        }
        else if (stage == TutorialStage.combat1)
        {
            CheckCombat(1);
        }
        else if (stage == TutorialStage.combat2)
        {
            CheckCombat(2);
        }
        else if (stage == TutorialStage.combat3)
        {
            CheckCombat(3);
        }
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        //Check if on one of the deflect stages
        if (stage == TutorialStage.deflect)
        {
            counter++;
            instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflect.ToString() + "</color>";
            // Once the goal is met the player may move again and the god-mode shooter is ended
            // with KillEnemy before the next stage starts.
            if (counter >= timesToDeflect)
            {
                RunManager.Instance.GetActivePlayer().SetCanMove(true);
                enemiesCombat3[0].KillEnemy();
                GoNextTutorial();
            }
        }
        else if (stage == TutorialStage.nonDeflect)
        {
            counter++;
            instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflect.ToString() + "</color>";
            if (counter >= timesToDeflect)
            {
                RunManager.Instance.GetActivePlayer().SetCanMove(true);
                enemiesCombat3[1].KillEnemy();
                GoNextTutorial();
            }
        }
        else if (stage == TutorialStage.deflectAura)
        {
            counter++;
            instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflectAura.ToString() + "</color>";
            // Aura and boomerang stages only count parries; they leave enemies and bombs as they
            // are.
            if (counter >= timesToDeflectAura)
            {
                GoNextTutorial();
            }
        }
        else if (stage == TutorialStage.deflectBoomerang)
        {
            counter++;
            instructionCounter.text = counter.ToString() + "<color=#FFFFFF> / " + timesToDeflectBoomerang.ToString() + "</color>";
            if (counter >= timesToDeflectBoomerang)
            {
                GoNextTutorial();
            }
        }
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        //Check if active boomerang was used
        if (stage == TutorialStage.active)
        {
            // Any attack in this stage triggers a check of whether the boomerang active was used;
            // advancing is delayed 0.4 s through DisableActiveTutorial.
            if (((Eradicator)RunManager.Instance.GetActivePlayer()).ActiveBoomerangUsed())
            {
                Invoke("DisableActiveTutorial", 0.4f);
            }
        }
    }

    private void DisableActiveTutorial()
    {
        // GoNextTutorial runs first, so stage is already skill by the time DisableActive runs, and
        // OnPlayerActiveFinished will not refill charges afterwards.
        GoNextTutorial();

        //Disable active after it is going to the next skill stage
        ((Eradicator)RunManager.Instance.GetActivePlayer()).DisableActive();
    }

    private void OnPlayerActiveFinished(OnPlayerActiveFinished eventData)
    {
        //Prevent player from discharging active
        if (stage == TutorialStage.active)
        {
            // Refilling on every finish keeps the active available while this stage lasts.
            RunManager.Instance.GetActivePlayer().IncreaseAllActiveCharges();
        }
    }

    private void OnDnaPieceCreated(OnDnaPieceCreated eventData)
    {
        //Change UI when clicking on a skill or alteration
        if (stage == TutorialStage.skill)
        {
            instructionTitle.SetLocalizationKey(mutationPlaceR.titleKey);
            instructionDescription.SetLocalizationKey(mutationPlaceR.textKey);
            // Picking a piece swaps to the place instructions, hides the action key after
            // remembering its state, and forces the panel visible.
            prevActionKeyEnable = instructionKey.gameObject.activeInHierarchy;
            instructionKey.gameObject.SetActive(false);
            panel.alpha = 1;
        }

        if (stage == TutorialStage.alteration)
        {
            //Destroy skills
            foreach (GameObject gm in skills)
            {
                // Unity's overloaded null check skips skill objects that are already destroyed.
                if (gm != null)
                {
                    Destroy(gm);
                }
            }

            instructionTitle.SetLocalizationKey(alterationPlaceR.titleKey);
            instructionDescription.SetLocalizationKey(alterationPlaceR.textKey);
            prevActionKeyEnable = instructionKey.gameObject.activeInHierarchy;
            instructionKey.gameObject.SetActive(false);
            panel.alpha = 1;
        }
    }

    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
        if (stage == TutorialStage.skill || stage == TutorialStage.alteration)
        {
            // Only flags placement and shows the instruction to leave the table; the stage changes
            // in OnGameUnpaused.
            piecePlaced = true;
            instructionTitle.SetLocalizationKey(escTableR.titleKey);
            instructionDescription.SetLocalizationKey(escTableR.textKey);
        }
    }

    private void OnGamePaused(OnGamePaused eventData)
    {
        // Records key visibility before hiding it, so OnGameUnpaused restores the same state.
        prevActionKeyEnable = instructionKey.gameObject.activeInHierarchy;
        panel.alpha = 0;
        instructionKey.gameObject.SetActive(false);
        moveKeys.SetActive(false);
    }

    private void OnGameUnpaused(OnGameUnpaused eventData)
    {
        //Go to next tutorial when a piece is placed
        if (stage == TutorialStage.skill || stage == TutorialStage.alteration)
        {
            // The flag is cleared right after advancing, so a later unpause in the next stage does
            // not advance again.
            if (piecePlaced)
            {
                GoNextTutorial();
                piecePlaced = false;
            }
        }

        // The panel is made visible on every unpause, and the move keys only return in the
        // movement stage on keyboard.
        panel.alpha = 1;
        instructionKey.gameObject.SetActive(prevActionKeyEnable);
        if (!AppController.Instance.GetInputManager().UsingController() && stage == TutorialStage.movement)
        {
            moveKeys.SetActive(true);
        }
    }

    private void OnProjectileShot(OnProjectileShot eventData)
    {
        //Alternates whether enemy projectiles can be deflected on the non deflect stage
        if (stage == TutorialStage.nonDeflect && eventData.Projectile.GetSource() == Source.Enemy)
        {
            // Applies the current flag to this shot, then flips it for the next one; player
            // projectiles are left unchanged.
            eventData.Projectile.ChangeDeflectable(nonDeflectable);
            nonDeflectable = !nonDeflectable;
        }
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        // Skipped while the pause UI is open so the move keys hidden by OnGamePaused stay hidden;
        // OnGameUnpaused restores them.
        if (stage == TutorialStage.movement && !RunManager.Instance.GetUIManager().GetPauseUI().IsEnabled())
        {
            if (eventData.NewInputType == InputType.Controller)
            {
                moveKeys.SetActive(false);
            }
            else
            {
                moveKeys.SetActive(true);
            }
        }
    }

    #endregion
}
