/*
 * Sends Unity Analytics custom events for game milestones that arrive over the event bus, and
 * writes the result of each main send to the log. Start subscribes every handler once, and each
 * handler returns at once unless analyticsEnabled is set, which Start takes from IsReleaseBuild.
 * Run-wide and per-world skill counters, plus baselines for cells, DNA and run time, are shared
 * state. OnRunStarted and OnWorldLoaded reset that state, OnDnaPiecePlaced and OnRoomStarted feed
 * it, and OnRoomFinished, OnWorldFinished and OnRunCompleted read it. Per-world figures are deltas
 * against the baselines stored at the end of OnWorldFinished, so they rely on the events arriving
 * in run order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Dorradex.Managers
{
  public class GameAnalytics : MonoBehaviour
  {
    private IEventBus eventBus;
    private AppController app;
    [SerializeField]
    private bool analyticsEnabled;
    /// <summary>
    /// Cell count at the end of the previous world in this run, or 0 at run start. OnWorldFinished
    /// subtracts it to report the cells gained in the world just finished.
    /// </summary>
    private int cellsUntilThen;
    /// <summary>
    /// Run DNA at the end of the previous world, or 0 at run start, used the same way as
    /// cellsUntilThen for the Generic DNA delta.
    /// </summary>
    private int dnaCurrencyUntilThen;
    /// <summary>
    /// Skill counts for the current world only. OnWorldLoaded zeroes them and OnWorldFinished
    /// reports the four colour counts.
    /// </summary>
    private GameAnalytics.SkillCounter worldSkills;
    /// <summary>
    /// Skill counts for the whole run. OnRunStarted zeroes them, and room and run events report
    /// their total.
    /// </summary>
    private GameAnalytics.SkillCounter runSkills;
    /// <summary>
    /// Run timer value at the previous world's end, or 0 at run start. OnWorldFinished subtracts it
    /// to get the world's duration.
    /// </summary>
    private float timeUntilThen;
    /// <summary>
    /// Run timer captured by OnRoomStarted, so OnRoomFinished can report the room's own duration.
    /// </summary>
    private float timerOnRoomStart;

    private void Start()
    {
      this.app = AppController.Instance;
      // This replaces any inspector value, so from here on events are sent and counters updated
      // only when the app reports a release build.
      this.analyticsEnabled = AppController.Instance.IsReleaseBuild();
      // A disabled component subscribes to nothing, and OnDestroy checks the same flag before it
      // unsubscribes.
      if (!this.enabled)
        return;
      this.eventBus = AppController.Instance.GetEventManager();
      this.eventBus.Subscribe<OnDnaPiecePlaced>(this.OnDnaPiecePlaced);
      this.eventBus.Subscribe<OnPlayerSelected>(this.OnPlayerSelected);
      this.eventBus.Subscribe<OnVirusUnlockPurchased>(this.OnVirusUnlockPurchased);
      this.eventBus.Subscribe<OnRoomStarted>(this.OnRoomStarted);
      this.eventBus.Subscribe<OnRoomFinished>(this.OnRoomFinished);
      this.eventBus.Subscribe<OnWorldLoaded>(this.OnWorldLoaded);
      this.eventBus.Subscribe<OnWorldFinished>(this.OnWorldFinished);
      this.eventBus.Subscribe<OnRunStarted>(this.OnRunStarted);
      this.eventBus.Subscribe<OnRunCompleted>(this.OnRunCompleted);
      this.eventBus.Subscribe<OnQuestCompleted>(this.OnQuestCompleted);
      this.eventBus.Subscribe<OnDnaUnlockPurchased>(this.OnDnaUnlockPurchased);
      this.eventBus.Subscribe<OnChallengeCompleted>(this.OnChallengeCompleted);
    }

    private void OnDestroy()
    {
      // eventBus stays null when Start returned before subscribing, so there is nothing to remove.
      if (this.eventBus == null || !this.enabled)
        return;
      // Removes exactly the twelve subscriptions Start added, one per event type.
      this.eventBus.Unsubscribe<OnDnaPiecePlaced>(this.OnDnaPiecePlaced);
      this.eventBus.Unsubscribe<OnPlayerSelected>(this.OnPlayerSelected);
      this.eventBus.Unsubscribe<OnVirusUnlockPurchased>(this.OnVirusUnlockPurchased);
      this.eventBus.Unsubscribe<OnRoomStarted>(this.OnRoomStarted);
      this.eventBus.Unsubscribe<OnRoomFinished>(this.OnRoomFinished);
      this.eventBus.Unsubscribe<OnWorldLoaded>(this.OnWorldLoaded);
      this.eventBus.Unsubscribe<OnWorldFinished>(this.OnWorldFinished);
      this.eventBus.Unsubscribe<OnRunStarted>(this.OnRunStarted);
      this.eventBus.Unsubscribe<OnRunCompleted>(this.OnRunCompleted);
      this.eventBus.Unsubscribe<OnQuestCompleted>(this.OnQuestCompleted);
      this.eventBus.Unsubscribe<OnDnaUnlockPurchased>(this.OnDnaUnlockPurchased);
      this.eventBus.Unsubscribe<OnChallengeCompleted>(this.OnChallengeCompleted);
    }

    private void OnDnaUnlockPurchased(OnDnaUnlockPurchased eventData)
    {
      if (!this.analyticsEnabled)
        return;
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnDnaUnlockPurchased", new Dictionary<string, object>()
      {
        {
          "DnaUnlock",
          eventData.Id
        }
      });
      Debug.Log("OnDnaUnlockPurchased " + analyticsResult.ToString());
    }

    private void OnChallengeCompleted(OnChallengeCompleted eventData)
    {
      if (!this.analyticsEnabled)
        return;
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnChallengeCompleted", new Dictionary<string, object>()
      {
        {
          "Challenge",
          eventData.Id
        }
      });
      Debug.Log("OnChallengeCompleted " + analyticsResult.ToString());
    }

    private void OnQuestCompleted(OnQuestCompleted eventData)
    {
      if (!this.analyticsEnabled)
        return;
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnQuestCompleted", new Dictionary<string, object>()
      {
        {
          "Quest",
          eventData.QuestId
        }
      });
      Debug.Log("OnQuestCompleted " + analyticsResult.ToString());
    }

    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Pieces whose skill type is Alteration or None are neither reported nor counted. Every
      // other piece sends one event and increments both the run and world totals.
      if (eventData.PlacedPiece.GetSkill().GetSkillType() != SkillType.Alteration)
      {
        if (eventData.PlacedPiece.GetSkill().GetSkillType() != SkillType.None)
        {
          AnalyticsResult analyticsResult = Analytics.CustomEvent("OnDnaPiecePlaced", new Dictionary<string, object>()
          {
            {
              "ID",
              eventData.PlacedPiece.GetSkill().GetId()
            },
            {
              "Family",
              eventData.PlacedPiece.GetMutationFamily()
            }
          });
          Debug.Log("OnDnaPiecePlaced " + analyticsResult.ToString());
          ++this.runSkills.total;
          ++this.worldSkills.total;
          // Families map to colour-named fields: Deflect to blue, Support to red, Damage to green
          // and Special to purple. Any other family adds only to total, so total can exceed the
          // sum of the four colours.
          switch (eventData.PlacedPiece.GetMutationFamily())
          {
            case MutationFamily.Deflect:
              ++this.runSkills.blue;
              ++this.worldSkills.blue;
              break;
            case MutationFamily.Support:
              ++this.runSkills.red;
              ++this.worldSkills.red;
              break;
            case MutationFamily.Damage:
              ++this.runSkills.green;
              ++this.worldSkills.green;
              break;
            case MutationFamily.Special:
              ++this.runSkills.purple;
              ++this.worldSkills.purple;
              break;
          }
        }
      }
    }

    private void OnPlayerSelected(OnPlayerSelected eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Stage, character, variant and unlock count are read from the app at send time, not taken
      // from the event data.
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnPlayerSelected", new Dictionary<string, object>()
      {
        {
          "Stage",
          this.app.GetProgressionManager().GetGameStage()
        },
        {
          "Type",
          this.app.GetSceneCharacter()
        },
        {
          "Variant",
          this.app.GetSceneCharacterVariant()
        },
        {
          "Characters Unlocked",
          this.app.GetProgressionManager().HowManyCharactersUnlocked()
        }
      });
      Debug.Log("OnPlayerSelected " + analyticsResult.ToString());
      // A second event whose name embeds the selected character lets variant picks be split per
      // character; for a character X the name is OnXVarPick. Its result is not logged.
      Analytics.CustomEvent("On" + this.app.GetSceneCharacter() + "VarPick", new Dictionary<string, object>()
      {
        {
          "Variant",
          this.app.GetSceneCharacterVariant()
        }
      });
    }

    private void OnVirusUnlockPurchased(OnVirusUnlockPurchased eventData)
    {
      if (!this.analyticsEnabled)
        return;
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnVirusUnlockPurchased", new Dictionary<string, object>()
      {
        {
          "Family",
          eventData.MutationFamily
        }
      });
      Debug.Log("OnVirusUnlockPurchased " + analyticsResult.ToString());
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Stores the run timer so the room's duration can be reported as a difference. For example,
      // a start at 42.5 s and a finish at 100 s gives a Time of 57.5.
      this.timerOnRoomStart = RunManager.Instance.GetRunTimerInSeconds();
    }

    private void OnRoomFinished(OnRoomFinished eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Skills is the run-wide total so far, not a count of skills placed in this room.
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnRoomFinished", new Dictionary<string, object>()
      {
        {
          "World",
          RunManager.Instance.GetCurrentWorld()
        },
        {
          "Room ID",
          eventData.Room.GetId()
        },
        {
          "Character",
          RunManager.Instance.GetActivePlayer().GetCharacterType()
        },
        {
          "Skills",
          this.runSkills.total
        },
        {
          "Time",
          RunManager.Instance.GetRunTimerInSeconds() - this.timerOnRoomStart
        }
      });
      Debug.Log("OnRoomFinished " + analyticsResult.ToString());
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Only the per-world skill counters reset here. The cell, DNA and time baselines move at the
      // end of OnWorldFinished instead.
      this.worldSkills.total = 0;
      this.worldSkills.blue = 0;
      this.worldSkills.red = 0;
      this.worldSkills.green = 0;
      this.worldSkills.purple = 0;
    }

    private void OnWorldFinished(OnWorldFinished eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Duration, cells and DNA are deltas since the previous world's end, or since run start for
      // the first world. For example, 120 cells now against a cellsUntilThen of 50 gives a Cells
      // Amount of 70.
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnWorldFinished", new Dictionary<string, object>()
      {
        {
          "World",
          eventData.WorldFinished
        },
        {
          "Order",
          RunManager.Instance.GetWorldsCompleted()
        },
        {
          "World Duration",
          RunManager.Instance.GetRunTimerInSeconds() - this.timeUntilThen
        },
        {
          "Deflect Skills",
          this.worldSkills.blue
        },
        {
          "Support Skills",
          this.worldSkills.red
        },
        {
          "Damage Skills",
          this.worldSkills.green
        },
        {
          "Special Skills",
          this.worldSkills.purple
        },
        {
          "Cells Amount",
          this.app.GetProgressionManager().GetCells() - (float) this.cellsUntilThen
        },
        {
          "Generic DNA",
          this.app.GetProgressionManager().GetRunDNA() - this.dnaCurrencyUntilThen
        }
      });
      Debug.Log("OnWorldFinished " + analyticsResult.ToString());
      // The event name carries the completion order as a word. With GetWorldsCompleted at 2 the
      // name is OnWorld, then WorldFinished, then EndOrder_Second_Time. A count outside 1 to 6
      // puts an empty word between the underscores.
      Analytics.CustomEvent("OnWorld" + eventData.WorldFinished + "EndOrder_" + this.ParseNumToOrder(RunManager.Instance.GetWorldsCompleted()) + "_Time", new Dictionary<string, object>()
      {
        {
          "Time",
          RunManager.Instance.GetRunTimerInSeconds() - this.timeUntilThen
        }
      });
      Analytics.CustomEvent("OnWorldEndOrder_" + this.ParseNumToOrder(RunManager.Instance.GetWorldsCompleted()) + "_Dna", new Dictionary<string, object>()
      {
        {
          "Dna",
          this.app.GetProgressionManager().GetRunDNA() - this.dnaCurrencyUntilThen
        }
      });
      // Baselines move to the current values only after all three events are built, so the next
      // world's deltas are measured from this point. The int cast drops any fraction of the cell
      // count.
      this.cellsUntilThen = (int) this.app.GetProgressionManager().GetCells();
      this.dnaCurrencyUntilThen = this.app.GetProgressionManager().GetRunDNA();
      this.timeUntilThen = RunManager.Instance.GetRunTimerInSeconds();
    }

    private void OnRunStarted(OnRunStarted eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Zeroing the baselines makes the first world's deltas count from run start. worldSkills is
      // left for OnWorldLoaded to reset.
      this.cellsUntilThen = 0;
      this.dnaCurrencyUntilThen = 0;
      this.runSkills.total = 0;
      this.runSkills.blue = 0;
      this.runSkills.red = 0;
      this.runSkills.green = 0;
      this.runSkills.purple = 0;
      this.timeUntilThen = 0.0f;
    }

    private void OnRunCompleted(OnRunCompleted eventData)
    {
      if (!this.analyticsEnabled)
        return;
      // Unlike OnWorldFinished, this event sends cells, DNA and virus samples as current totals,
      // not deltas.
      AnalyticsResult analyticsResult = Analytics.CustomEvent("OnRunCompleted", new Dictionary<string, object>()
      {
        {
          "Character",
          eventData.Player.GetCharacterType()
        },
        {
          "Succesful Run",
          !eventData.PlayerIsDead
        },
        {
          "Worlds Completed",
          RunManager.Instance.GetWorldsCompleted()
        },
        {
          "Run Time",
          eventData.GetTimeInSeconds()
        },
        {
          "Skills",
          this.runSkills.total
        },
        {
          "Cells Amount",
          this.app.GetProgressionManager().GetCells()
        },
        {
          "Generic DNA",
          this.app.GetProgressionManager().GetRunDNA()
        },
        {
          "Virus Samples",
          this.app.GetProgressionManager().GetVirusSamples()
        }
      });
      Debug.Log("OnRunCompleted " + analyticsResult.ToString());
      // The separate successful-run time event is sent only when the player did not die.
      if (eventData.PlayerIsDead)
        return;
      Analytics.CustomEvent("OnSuccessfulRunTime", new Dictionary<string, object>()
      {
        {
          "Time",
          eventData.GetTimeInSeconds()
        }
      });
    }

    /// <summary>
    /// Turns 1 to 6 into an English order word for event names. Any other number, including 0,
    /// gives an empty string.
    /// </summary>
    private string ParseNumToOrder(int num)
    {
      switch (num)
      {
        case 1:
          return "First";
        case 2:
          return "Second";
        case 3:
          return "Third";
        case 4:
          return "Forth";
        case 5:
          return "Fifth";
        case 6:
          return "Sixth";
        default:
          return "";
      }
    }

    /// <summary>
    /// A value struct held directly in two fields, so the increments and resets in the handlers
    /// change those fields in place.
    /// </summary>
    public struct SkillCounter
    {
      public int total;
      public int blue;
      public int red;
      public int green;
      public int purple;
    }
  }
}
