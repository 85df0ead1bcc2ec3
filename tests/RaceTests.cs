/*
 * Drives the race scene frame by frame to check the start countdown, lap and checkpoint counting,
 * scoring, the results table, race position and the lap clock. Each test gets a fresh scene from
 * the base constructor. Karts are moved by placing them on trigger boxes and stepping the engine,
 * and state is then read back from the start manager, the racers and the clock. A racer has to
 * cross checkpoints 1, 2 and 3 before the finish counts. Finish times only mean something after
 * Return and the three-second countdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests : SceneTest
{
    StartManager sm => scene.startManager;
    /// <summary>
    /// The player comes first, followed by the bots in scene order, so one array can check every
    /// racer at once.
    /// </summary>
    Player[] Racers => scene.bots.Prepend(scene.player).ToArray();

    /// <summary>Carries a racer into each trigger box in turn, a frame in each.</summary>
    static void Cross(Player racer, params TrackTrigger[] triggers)
    {
        // Each position is held for one engine step, so each trigger sees the racer before it
        // moves on to the next one.
        foreach (var t in triggers)
        {
            racer.transform.position = t.transform.position;
            EngineHost.Step();
        }
    }

    /// <summary>
    /// Tests number checkpoints from 1, so Cp(1) is the first element of the scene's checkpoint
    /// list.
    /// </summary>
    TrackTrigger Cp(int i) => scene.checkpoints[i - 1];

    [Fact]
    public void ReturnCountsDownThreeTwoOneThenGoStartsKartsClockAndMusic()
    {
        // Before Return is pressed, the start screen is up, every racer is disabled and no music
        // plays.
        EngineHost.Step();
        Assert.True(sm.startScreenPanel.activeSelf);
        Assert.All(Racers, r => Assert.False(r.enabled));
        Assert.False(scene.audio.musicSource.isPlaying);

        // Return is held for exactly one frame and then released, so the countdown starts from a
        // single key-down.
        Hold(KeyCode.Return);
        EngineHost.Step();
        Hold();
        // The first text is read right after the key frame and the next three a second apart,
        // which gives four texts in all.
        var shown = new List<string> { sm.countdownText.text };
        for (int i = 0; i < 3; i++)
        {
            Assert.False(scene.clock.isRunning);
            EngineHost.Run(1f);
            shown.Add(sm.countdownText.text);
        }
        Assert.False(sm.startScreenPanel.activeSelf);
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, shown);
        // Only countdown and music clip names are compared, so other clips played in between don't
        // change the order.
        Assert.Equal(new[] { "beep", "beep", "beep", "go", "music" },
            AudioSource.played.Select(c => c.name).Where(n => n is "beep" or "go" or "music"));
        Assert.All(Racers, r => Assert.True(r.enabled));
        Assert.True(scene.clock.isRunning);
        Assert.True(scene.audio.musicSource.isPlaying);

        // One more second after GO hides the countdown text object.
        EngineHost.Run(1f);
        Assert.False(sm.countdownText.gameObject.activeSelf);
    }

    [Fact]
    public void CheckpointsInOrderThenTheFinishCountALapSkippingOneDoesNot()
    {
        var bot = scene.bots[0];
        // The first finish crossing counts for nothing. The full ring 1, 2, 3 and then the finish
        // raises the lap to 2 and resets the last checkpoint to 0.
        Cross(bot, scene.finish, Cp(1), Cp(2), Cp(3), scene.finish);
        Assert.Equal((2, 0), (bot.currentLap, bot.lastCheckpoint));

        // Skipping 2 leaves the last checkpoint at 1, so checkpoint 3 and the finish are ignored.
        // Only the late crossing of 2 is accepted, ending at lap 2 with checkpoint 2.
        Cross(bot, Cp(1), Cp(3), scene.finish, Cp(2));
        Assert.Equal((2, 2), (bot.currentLap, bot.lastCheckpoint));
    }

    [Fact]
    public void FinishersGetScoreTimeAndPlaceAndThePlayersFinishShowsResults()
    {
        // In a one-lap race, the first completed lap is the finish.
        sm.maxLaps = 1;
        StartRace();
        // One second of racing makes the first finish time start with 00:01.0.
        EngineHost.Run(1f);
        var bot = scene.bots[1];
        Cross(bot, Cp(1), Cp(2), Cp(3), scene.finish);
        // Scores fall by one million per place: the first finisher gets 9,000,000, the player in
        // second gets 8,000,000 and the last bot gets 7,000,000.
        Assert.Equal(9000000f, bot.raceScore);
        Assert.False(bot.enabled);
        Assert.StartsWith("00:01.0", bot.finalRaceTime);
        // A bot's finish doesn't open the results.
        Assert.False(sm.resultsPanel.activeSelf);

        // The caves are set to None to show that the player's final lap doesn't reroll them,
        // unlike an ordinary lap.
        scene.caves.leftCaveUpgrade = UpgradeType.None;
        Cross(scene.player, Cp(1), Cp(2), Cp(3), scene.finish);
        Assert.Equal(8000000f, scene.player.raceScore);
        Assert.False(scene.player.enabled);
        Assert.Equal(UpgradeType.None, scene.caves.leftCaveUpgrade);
        // The results panel opens two seconds after the player finishes: it is still hidden at 1.9
        // s and shown at 2.0 s.
        EngineHost.Run(1.9f);
        Assert.False(sm.resultsPanel.activeSelf);
        EngineHost.Run(0.1f);
        Assert.True(sm.resultsPanel.activeSelf);
        Assert.StartsWith("1. Bot 2 <pos=70%>00:01.", sm.resultsListText.text);

        // Po dojetí hráče se dál počítají jen boti, a tabulka se obnoví
        Cross(scene.bots[0], Cp(1), Cp(2), Cp(3), scene.finish);
        Assert.Equal(7000000f, scene.bots[0].raceScore);
        Assert.Contains("3. Bot 1 <pos=70%>00:0", sm.resultsListText.text);
    }

    [Fact]
    public void EachLapOfThePlayerRerollsTheCavesButNotABots()
    {
        scene.caves.leftCaveUpgrade = UpgradeType.None;
        Cross(scene.bots[0], Cp(1), Cp(2), Cp(3), scene.finish);
        Assert.Equal(UpgradeType.None, scene.caves.leftCaveUpgrade);
        Cross(scene.player, Cp(1), Cp(2), Cp(3), scene.finish);
        Assert.NotEqual(UpgradeType.None, scene.caves.leftCaveUpgrade);
    }

    [Fact]
    public void ResultsTableListsFinishersInOrderThenTheRest()
    {
        // Order follows score, highest first. Bot 2 with 9,000,000 leads, bot 1 with 8,000,000
        // follows, and the player with 30000 and no finish time is last with an empty time column.
        scene.player.raceScore = 30000f;
        scene.bots[0].raceScore = 8000000f;
        scene.bots[0].finalRaceTime = "01:02.30";
        scene.bots[1].raceScore = 9000000f;
        scene.bots[1].finalRaceTime = "01:00.00";
        sm.UpdateResultsUI();
        // Each row is place, name, a 70% tab stop and the time, followed by two newlines.
        Assert.Equal("1. Bot 2 <pos=70%>01:00.00\n\n2. Bot 1 <pos=70%>01:02.30\n\n3. Hráč <pos=70%>\n\n", sm.resultsListText.text);

        // Prázdný slot bota se do tabulky nepíše
        sm.botScripts[0] = null;
        sm.UpdateResultsUI();
        Assert.Equal("1. Bot 2 <pos=70%>01:00.00\n\n2. Hráč <pos=70%>\n\n", sm.resultsListText.text);
    }

    [Fact]
    public void PositionComesFromLapThenCheckpointThenDistanceToTheNextOne()
    {
        // Všichni v kole 1 bez checkpointu: rozhoduje vzdálenost k checkpointu 1
        scene.player.transform.position = RaceScene.OnRing(80f);
        EngineHost.Step();
        Assert.Equal("1st", sm.positionText.text);

        // A later checkpoint outranks a shorter distance.
        scene.bots[0].lastCheckpoint = 1;
        EngineHost.Step();
        Assert.Equal("2nd", sm.positionText.text);

        scene.player.lastCheckpoint = 3;
        // A higher lap beats a higher checkpoint: both bots on lap 2 pass the player, who is on
        // lap 1 at checkpoint 3.
        scene.bots[0].currentLap = 2;
        scene.bots[1].currentLap = 2;
        EngineHost.Step();
        Assert.Equal("3rd", sm.positionText.text);

        // Prázdný slot bota se přeskočí
        sm.botScripts[1] = null;
        // With bot 2's slot empty, only bot 1 is ranked ahead, so the player moves up to second.
        EngineHost.Step();
        Assert.Equal("2nd", sm.positionText.text);
    }

    [Fact]
    public void SingleCounterChannelNeedsEveryCheckpointInOrderBeforeALap()
    {
        // Console output is captured so the start manager's log line can be read, and it is
        // restored at the end.
        var (log, console) = (new StringWriter(), Console.Out);
        Console.SetOut(log);
        // Checkpoint 1 is accepted, 3 is refused and 2 is accepted, so the finish still lacks 3
        // and the lap stays at 1.
        sm.HitCheckpoint(1);
        sm.HitCheckpoint(3);
        sm.HitCheckpoint(2);
        sm.HitFinishLine();
        Assert.Equal(1, sm.currentLap);
        Assert.Contains("Podvodníku!", log.ToString());

        scene.caves.leftCaveUpgrade = UpgradeType.None;
        // Progress carries over: with 2 already recorded, hitting 3 completes the set, so the
        // finish counts lap 2 and rerolls the caves.
        sm.HitCheckpoint(3);
        sm.HitFinishLine();
        Assert.Equal(2, sm.currentLap);
        Assert.NotEqual(UpgradeType.None, scene.caves.leftCaveUpgrade);

        // Další kolo znovu od checkpointu 1
        sm.HitCheckpoint(2);
        sm.HitCheckpoint(3);
        sm.HitFinishLine();
        Assert.Equal(2, sm.currentLap);
        Console.SetOut(console);
    }

    [Fact]
    public void ClockTurnsItsHandsAndGearsAndFormatsTheTime()
    {
        scene.clock.StartClock();
        scene.player.currentLap = 2;
        // After 61.5 s, 6 degrees per second gives 369 % 360 = 9, so the seconds hand reads 351.
        // The minutes hand turns 0.5 degrees per second, giving 360 − 30.75 = 329.25, and lap 2
        // puts the laps hand at 240.
        EngineHost.Run(61.5f);
        Assert.Equal("01:01.50", scene.clock.GetFormattedTime());
        Assert.Equal(360f - 61.5f * 6f % 360f, scene.clock.secondsHand.localEulerAngles.z, 1);
        Assert.Equal(360f - 61.5f * 0.5f, scene.clock.minutesHand.localEulerAngles.z, 1);
        Assert.Equal(240f, scene.clock.lapsHand.localEulerAngles.z, 1);
        float gear(int i) => scene.clock.gears[i].localEulerAngles.z;
        // Gear 0 turns 30 degrees per second, giving 1845 % 360 = 45. Gear 1 mirrors it at 315.
        Assert.Equal(61.5f * 30f % 360f, gear(0), 1);
        Assert.Equal(360f - gear(0), gear(1), 1);
    }
}
