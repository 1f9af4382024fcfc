// Stand-in for the card game's front end (LBoL.Presentation): the game master that runs the game and
// its coroutines, and the reward and card panels. No screen: the player's part is GameMaster.Play.
using System;
using System.Collections.Generic;
using System.Linq;
using LBoL.Base;
using LBoL.Core;
using LBoL.Core.Stations;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.UI.Widgets;
using UnityEngine;

namespace LBoL.Presentation
{
    public sealed class GameMaster : Singleton<GameMaster>
    {
        /// <summary>Where the game tells what it offers and what the player takes; null is silent.</summary>
        public static Action<string> Log;

        public GameRunController CurrentGameRun { get; private set; }

        /// <summary>Starts the run, with the jade boxes added to it, at the first stage's entry station.</summary>
        public static void StartGameRun(GameRunController gameRun)
        {
            Instance.CurrentGameRun = gameRun;
            gameRun.EnterStage(0);
        }

        public static void RequestEnterNextStage() => Instance.CurrentGameRun.EnterStage(Instance.CurrentGameRun._stageIndex + 1);

        /// <summary>
        /// Plays the current run as a player would, frame by frame: takes the first reward shown, answers
        /// each card choice with the first cards offered, and when nothing else moves finishes and then
        /// leaves the station it started on. Ends when that station is left or no longer current.
        /// </summary>
        public static void Play()
        {
            var gameRun = Instance.CurrentGameRun;
            var station = gameRun.CurrentStation;
            var rewardPanel = UiManager.GetPanel<RewardPanel>();
            while (true)
            {
                if (rewardPanel.IsVisible && rewardPanel._rewardWidgets.Count > 0)
                {
                    Log?.Invoke("exhibits offered: " + string.Join(", ", rewardPanel._rewardWidgets.Select(widget => widget.Reward.Exhibit.Id)));
                    rewardPanel._rewardWidgets[0].Click();
                }
                else if (gameRun.InteractionViewer.Pending is { SelectedCards: null } interaction)
                {
                    interaction.Select(interaction.PendingCards.Take(interaction.Min));
                    Log?.Invoke($"{interaction.Description ?? "Choose a card."} offered: {string.Join(", ", interaction.PendingCards)}; taken: {string.Join(", ", interaction.SelectedCards)}");
                }
                else if (!CoroutineRunner.StepFrame())
                {
                    if (gameRun.CurrentStation != station || station.Status == StationStatus.Exited)
                        return;
                    station.Status = station.Status == StationStatus.Entered ? StationStatus.Complete : StationStatus.Exited;
                }
            }
        }
    }
}

namespace LBoL.Presentation.UI
{
    public static class UiManager
    {
        static readonly Dictionary<Type, UiPanel> panels = new();

        public static T GetPanel<T>() where T : UiPanel, new()
        {
            if (!panels.TryGetValue(typeof(T), out var panel))
                panels[typeof(T)] = panel = new T();
            return (T)panel;
        }
    }

    public abstract class UiPanel
    {
        public bool IsVisible { get; protected set; }

        public void Hide() => IsVisible = false;
    }
}

namespace LBoL.Presentation.UI.Panels
{
    public sealed class ShowRewardContent
    {
        public Station Station { get; set; }
        public bool ShowNextButton { get; set; }
    }

    public sealed class RewardPanel : UiPanel
    {
        public List<RewardWidget> _rewardWidgets = new();

        /// <summary>A widget for each of the station's rewards; clicking one claims it for the player.</summary>
        public void Show(ShowRewardContent content)
        {
            _rewardWidgets.Clear();
            foreach (var reward in content.Station.Rewards)
            {
                var widget = new RewardWidget { Reward = reward };
                widget.Click = () =>
                {
                    GameMaster.Instance.StartCoroutine(GameMaster.Instance.CurrentGameRun.GainExhibitRunner(reward.Exhibit));
                    _rewardWidgets.Remove(widget);
                };
                _rewardWidgets.Add(widget);
            }
            IsVisible = true;
        }
    }

    /// <summary>Nothing in this stand-in shows cards, so it is never visible.</summary>
    public sealed class ShowCardsPanel : UiPanel { }
}

namespace LBoL.Presentation.UI.Widgets
{
    public sealed class RewardWidget
    {
        public Action Click;
        public StationReward Reward { get; internal set; }
    }
}
