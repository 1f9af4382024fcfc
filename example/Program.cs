// The start: does the host's part. Loads the mod as the plug-in loader would and lists the jade boxes that
// the game now has; given a jade box id, starts a run with it as the game would and plays it as a player.
// Usage: dotnet run --project example -- [--watermark] [<jade box id> [seed] [character]]
using System;
using System.Linq;
using AddWatermark;
using BepInEx;
using BepInEx.Bootstrap;
using LBoL.Core;
using LBoL.Presentation;
using StagePractice;
using UnityEngine;

Chainloader.PluginInfos["neo.lbol.frameworks.entitySideloader"] = new PluginInfo();
if (args.Contains("--watermark"))
    Chainloader.PluginInfos["neo.lbol.tools.watermark"] = new PluginInfo();
args = args.Where(arg => arg != "--watermark").ToArray();
new GameObject().AddComponent<BepinexPlugin>();
foreach (var config in Library.EnumerateJadeBoxConfigs())
    Console.WriteLine($"{config.Id} [{string.Join(", ", config.Group)}] {config.Name}: {config.Description}");
Console.WriteLine($"watermark shown: {API.WatermarkShown}");
if (args.Length == 0)
    return 0;

GameRunController gameRun;
try
{
    gameRun = new GameRunController(args.Length > 1 ? ulong.Parse(args[1]) : 1, args.Length > 2 ? args[2] : "Reimu");
    gameRun.AddJadeBox(Library.CreateJadeBox(args[0]));
}
catch (ArgumentException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
GameMaster.Log = Console.WriteLine;
GameMaster.StartGameRun(gameRun);
GameMaster.Play();
Console.WriteLine($"act {gameRun._stageIndex + 1}, money {gameRun.Money}");
Console.WriteLine("exhibits: " + string.Join(", ", gameRun.Player.Exhibits.Select(exhibit => exhibit.Id)));
Console.WriteLine("deck: " + string.Join(", ", gameRun.BaseDeck));
return 0;
