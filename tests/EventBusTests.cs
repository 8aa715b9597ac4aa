/*
 * Checks that the event bus defers delivery: a published event reaches no handler until the next
 * Engine.Frame, an unsubscribed handler gets nothing, and handlers of other event types are never
 * called.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;
using Xunit;

public class EventBusTests
{
    [Fact]
    public void PublishedEventReachesSubscribersOnTheNextFrameOnly()
    {
        Fresh.Start();
        IEventBus bus = new GameObject("Events").AddComponent<EventManager>();
        List<OnQuestCompleted> got = new List<OnQuestCompleted>();
        List<OnQuestCompleted> leaver = new List<OnQuestCompleted>();
        int cutscenes = 0;
        // The handler is kept in a variable so that the same delegate instance can be handed to
        // Unsubscribe later.
        EventHandler<OnQuestCompleted> leaving = e => leaver.Add(e);
        bus.Subscribe<OnQuestCompleted>(e => got.Add(e));
        bus.Subscribe(leaving);
        bus.Subscribe<OnCutsceneStarted>(e => cutscenes++);
        bus.Unsubscribe(leaving);

        bus.Publish(new OnQuestCompleted(7));
        Assert.Empty(got);
        Engine.Frame();

        Assert.Equal(7, Assert.Single(got).QuestId);
        Assert.Empty(leaver);
        Assert.Equal(0, cutscenes);
    }
}
