/*
 * Drives the race from standard input: each line names the keys held for one second,
 * EngineHost.Run(1f) steps the scene through that second, and then the start panel, countdown,
 * position, clock, weather, HUD icons, cave signs, a leaderboard and any sounds are printed.
 */
using System;
using System.Linq;
using UnityEngine;

// The start: builds the race scene and does the engine's part. Each line of standard input holds
// KeyCode names for one second of game time; after each second the screen is printed.
var scene = RaceScene.Build();
int second = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    // Held keys are replaced on each line, not added to, so a key must be repeated on every line
    // to stay held, and a blank line releases them all.
    Input.heldKeys.Clear();
    foreach (var name in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        if (Enum.TryParse(name, out KeyCode key)) Input.heldKeys.Add(key);
        else Console.WriteLine($"(unknown key {name})");
    }
    // Cleared before the run so the sounds line lists only this second's clips.
    AudioSource.played.Clear();
    EngineHost.Run(1f);
    second++;

    var sm = scene.startManager;
    string Shown(TMPro.TextMeshProUGUI t) => t.gameObject.activeInHierarchy ? t.text : "-";
    string Icon(UnityEngine.UI.Image i) => i.enabled && i.sprite != null ? i.sprite.name : "-";
    Console.WriteLine($"[{second,3} s] keys: {(line.Trim() == "" ? "none" : line.Trim())}");
    Console.WriteLine($"  start panel: {(sm.startScreenPanel.activeSelf ? "shown" : "-")}  countdown: {Shown(sm.countdownText)}  position: {Shown(sm.positionText)}  clock: {scene.clock.GetFormattedTime()}");
    Console.WriteLine($"  weather: {scene.weather.currentWeather}  HUD weather: {Icon(scene.hud.weatherImage)}  HUD upgrade: {Icon(scene.hud.upgradeImage)}  " +
        $"signs: {scene.signs.leftSign.sprite?.name ?? "-"} | {scene.signs.rightSign.sprite?.name ?? "-"}");
    // Ranked by raceScore, highest first; the sort is stable, so the player stays ahead of a bot
    // with an equal score.
    var racers = new[] { scene.player }.Concat(scene.bots).OrderByDescending(r => r.raceScore).ToList();
    foreach (var r in racers)
        Console.WriteLine($"  {racers.IndexOf(r) + 1}. {r.playerName,-6} lap {r.currentLap} cp {r.lastCheckpoint} speed {r.current_speed,5:F1}" +
            (r.isKnockedOut ? " knocked out" : "") + (r.finalRaceTime != "" ? $" finished {r.finalRaceTime}" : ""));
    if (sm.resultsPanel.activeSelf) Console.WriteLine("  results:\n    " + sm.resultsListText.text.Replace("\n\n", "\n    ").TrimEnd());
    if (AudioSource.played.Count > 0) Console.WriteLine($"  sounds: {string.Join(", ", AudioSource.played.Select(c => c.name))}");
}
