/*
 * Tests for the StagePractice mod. Each test loads the plugin, builds a run with one of its
 * practice jade boxes, then starts the run and plays it out through GameMaster. The checks cover
 * the registered jade box configs, the watermark switch set by an installed plugin key, the bonus
 * money, exhibits and cards, the jump to the chosen act, and which exhibits are offered.
 * Chainloader.PluginInfos, GameMaster.Log and the running coroutines are shared static state, so
 * the tests must not run in parallel.
 */
using System.Collections.Generic;
using System.Linq;
using AddWatermark;
using BepInEx;
using BepInEx.Bootstrap;
using LBoL.Base;
using LBoL.Core;
using LBoL.EntityLib.Exhibits.Shining;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using StagePractice;
using UnityEngine;
using Xunit;

// The stand-ins hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StagePracticeTests
{
    static void LoadMod()
    {
        // The side-loader key is set on every load, so a test that cleared the dictionary still
        // loads with it present.
        Chainloader.PluginInfos["neo.lbol.frameworks.entitySideloader"] = new PluginInfo();
        // AddComponent runs the plugin's Awake at once, so its effects are in place when LoadMod
        // returns.
        new GameObject().AddComponent<BepinexPlugin>();
    }

    /// <summary>
    /// Loading first lets Library.CreateJadeBox resolve the mod's jade box ids.
    /// </summary>
    static GameRunController NewRun(string jadeBox, ulong seed = 1, string character = "Reimu")
    {
        LoadMod();
        var gameRun = new GameRunController(seed, character);
        gameRun.AddJadeBox(Library.CreateJadeBox(jadeBox));
        return gameRun;
    }

    [Fact]
    public void TheModLoadsItsJadeBoxesAndTheWatermarkOnlyWhenInstalled()
    {
        // With no watermark key left over from another test, WatermarkShown must stay false.
        Chainloader.PluginInfos.Clear();
        LoadMod();
        Assert.False(API.WatermarkShown);
        // Lines are sorted, so the order in which configs are enumerated does not matter.
        Assert.Equal(
            new[]
            {
                "StagePracticeAct2JadeBox|StagePractice|Stage Practice-Act 2-|Start the game on Act 2. Allows you to choose additional bonuses.",
                "StagePracticeAct3JadeBox|StagePractice|Stage Practice-Act 3-|Start the game on Act 3. Allows you to choose additional bonuses.",
                "StagePracticeAct4JadeBox|StagePractice|Stage Practice-Act 4-|Start the game on Act 4. Allows you to choose additional bonuses.",
            },
            Library.EnumerateJadeBoxConfigs().Select(c => $"{c.Id}|{string.Join(",", c.Group)}|{c.Name}|{c.Description}").OrderBy(line => line));

        Chainloader.PluginInfos["neo.lbol.tools.watermark"] = new PluginInfo();
        LoadMod();
        Assert.True(API.WatermarkShown);
        // Later tests load without the watermark key.
        Chainloader.PluginInfos.Clear();
    }

    /// <summary>
    /// The stage column is the act minus one, e.g. Act 3 gives index 2; the other pairs bound the
    /// money and the exhibits and cards gained.
    /// </summary>
    [Theory]
    [InlineData("StagePracticeAct2JadeBox", 1, 100, 150, 4, 4, 7, 7)]
    [InlineData("StagePracticeAct3JadeBox", 2, 150, 225, 7, 8, 7, 12)]
    [InlineData("StagePracticeAct4JadeBox", 3, 200, 300, 10, 12, 9, 17)]
    public void APracticeRunGivesItsBonusesThenJumpsToItsAct(string jadeBox, int stage, int minMoney, int maxMoney,
        int minExhibits, int maxExhibits, int minDeck, int maxDeck)
    {
        var gameRun = NewRun(jadeBox);
        // These counts are taken before the run starts, so the range checks measure only what the
        // practice bonuses added.
        int exhibits = gameRun.Player.Exhibits.Count, deck = gameRun.BaseDeck.Count;

        GameMaster.StartGameRun(gameRun);
        GameMaster.Play();

        Assert.Equal(stage, gameRun._stageIndex);
        Assert.Same(gameRun.Stages[stage].EntryStation, gameRun.CurrentStation);
        Assert.InRange(gameRun.Money, minMoney, maxMoney);
        Assert.InRange(gameRun.Player.Exhibits.Count - exhibits, minExhibits, maxExhibits);
        Assert.InRange(gameRun.BaseDeck.Count - deck, minDeck, maxDeck);
        // Entering the act's entry station started nothing again.
        Assert.False(UiManager.GetPanel<RewardPanel>().IsVisible);
        // False means no coroutine moved: none is left, or every remaining one waits on an unmet
        // WaitUntil.
        Assert.False(CoroutineRunner.StepFrame());
    }

    // Every exhibit of four colours held and one left of each other colour: a round must pass over the colours
    // with none left, in Act 3 and 4 the one that the player took from in the round before among them.
    [Theory]
    [InlineData("StagePracticeAct2JadeBox")]
    [InlineData("StagePracticeAct3JadeBox")]
    [InlineData("StagePracticeAct4JadeBox")]
    public void TheOffersLeadWithAnotherCharactersExhibitAndNeverHoldOneThePlayerHas(string jadeBox)
    {
        // Several seeds test the offer rule over different draws.
        foreach (ulong seed in new ulong[] { 1, 2, 3 })
        {
            var gameRun = NewRun(jadeBox, seed, "Marisa");
            // All three owner-less shining exhibits of the first four colours, two of the others.
            var held = Library.EnumerateExhibitTypes()
                .Where(tc => tc.Item2.Rarity == Rarity.Shining && tc.Item2.Owner == null)
                .GroupBy(tc => tc.Item2.BaseManaColor)
                .SelectMany((colour, i) => colour.Take(i < 4 ? 3 : 2))
                .Select(tc => Library.CreateExhibit(tc.Item1))
                .ToList();
            gameRun.Player.Exhibits.AddRange(held);
            var offeredAndHeld = new List<string>();
            GameMaster.Log = line =>
            {
                // 18 is the length of the prefix, and any offered id the player already holds at
                // that moment is recorded as a failure.
                if (line.StartsWith("exhibits offered: "))
                    offeredAndHeld.AddRange(line.Substring(18).Split(", ").Where(id => gameRun.Player.Exhibits.Any(e => e.Id == id)));
            };

            GameMaster.StartGameRun(gameRun);
            // The rewards are read before Play, which moves the run past this station.
            var offered = gameRun.CurrentStation.Rewards.Select(reward => reward.Exhibit).ToList();
            GameMaster.Play();
            // Reset so later tests do not write into this run's list.
            GameMaster.Log = null;

            Assert.Equal(3, offered.Count);
            // The run is Marisa's, so the first offer must belong to one of the other three
            // characters.
            Assert.Contains(offered[0].Config.Owner, new[] { "Reimu", "Sakuya", "Cirno" });
            Assert.Empty(offeredAndHeld);
        }
    }

    [Fact]
    public void ShijieSuipianAndHouhuMenGiveTwoMoreTransformsAndRemovals()
    {
        var gameRun = NewRun("StagePracticeAct2JadeBox");
        // Both exhibits are added before the run starts, so they apply to the practice bonuses.
        gameRun.Player.Exhibits.Add(Library.CreateExhibit<ShijieSuipian>());
        gameRun.Player.Exhibits.Add(Library.CreateExhibit<HouhuMen>());
        var startingDeck = gameRun.BaseDeck.ToList();

        GameMaster.StartGameRun(gameRun);
        GameMaster.Play();

        // Act 2 adds seven picks and a tool card; the player gives up the first cards, the starting ones.
        Assert.Equal(startingDeck.Count + 8 - 3, gameRun.BaseDeck.Count);
        // Six starting cards must be gone, three removed and three transformed; with 10 starting
        // cards, 4 originals remain.
        Assert.Equal(startingDeck.Count - 3 - 3, gameRun.BaseDeck.Count(startingDeck.Contains));
    }
}
