// Stand-in for the card game's run logic (LBoL.Core): the run, its player, deck, stages and stations,
// jade boxes, exhibits, cards, card rolls and card interactions. Plain: only what the mod and the start use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.ConfigData;
using LBoL.Core.Cards;
using LBoL.Core.Battle.Interactions;
using LBoL.Core.Randoms;
using LBoL.Core.Stations;
using LBoL.Presentation;
using UnityEngine;

namespace LBoL.Core
{
    public enum Locale { En }

    public sealed class GameRunController
    {
        readonly List<Card> baseDeck = new();

        public GameRunController(ulong seed, string characterId)
        {
            if (!Library.Characters.TryGetValue(characterId, out var character))
                throw new ArgumentException($"Unknown character {characterId}.");
            DebutRng = new RandomGen(seed);
            CardRng = new RandomGen(seed + 1);
            GameRunEventRng = new RandomGen(seed + 2);
            Player = new PlayerUnit(characterId);
            var exhibit = Library.CreateExhibit(character.Exhibit);
            exhibit.Owner = Player;
            Player.Exhibits.Add(exhibit);
            baseDeck.AddRange(Library.StartingDeck(character.Card).Select(config => new Card(config)));
            Stages = Enumerable.Range(0, 4).Select(_ => new Stage(this)).ToList();
        }

        public RandomGen DebutRng { get; }
        public RandomGen CardRng { get; }
        public RandomGen GameRunEventRng { get; }
        public PlayerUnit Player { get; }
        public int Money { get; private set; }
        public List<Stage> Stages { get; }
        public int _stageIndex;
        public Stage CurrentStage => Stages[_stageIndex];
        public Station CurrentStation { get; private set; }
        public InteractionViewer InteractionViewer { get; } = new();
        public GameEvent<StationEventArgs> StationEntered { get; } = new();
        public IReadOnlyList<Card> BaseDeck => baseDeck;
        /// <summary>No card of this stand-in's library is unremovable.</summary>
        public IEnumerable<Card> BaseDeckWithOutUnremovable => baseDeck;

        /// <summary>The box gets this run, then its OnAdded.</summary>
        public void AddJadeBox(JadeBox jadeBox) => jadeBox.AddTo(this);

        public void GainMoney(int money)
        {
            Money += money;
            Say($"money +{money}, now {Money}");
        }

        public IEnumerator GainExhibitRunner(Exhibit exhibit, bool animate = false, object source = null)
        {
            exhibit.Owner = Player;
            Player.Exhibits.Add(exhibit);
            Say($"exhibit gained: {exhibit.Id}");
            yield break;
        }

        /// <summary>isNew only marks the cards in the game's deck view, which this stand-in doesn't have.</summary>
        public void AddDeckCards(IEnumerable<Card> cards, bool isNew = false)
        {
            var added = cards.ToList();
            baseDeck.AddRange(added);
            Say("cards added: " + string.Join(", ", added));
        }

        public void RemoveDeckCards(IEnumerable<Card> cards, bool animate = false)
        {
            var removed = cards.ToList();
            baseDeck.RemoveAll(removed.Contains);
            Say("cards removed: " + string.Join(", ", removed));
        }

        public void UpgradeDeckCards(IEnumerable<Card> cards, bool animate = false)
        {
            var upgraded = cards.ToList();
            upgraded.ForEach(card => card.IsUpgraded = true);
            Say("cards upgraded: " + string.Join(", ", upgraded));
        }

        /// <summary>count different cards, weighted by the table.</summary>
        public Card[] RollCards(RandomGen rng, CardWeightTable table, int count) =>
            CardPool(table).SampleMany(rng, count, true).Select(config => new Card(config)).ToArray();

        public Card RollTransformCard(RandomGen rng, CardWeightTable table, bool upgraded = false) =>
            new(CardPool(table).SampleMany(rng, 1, true)[0]) { IsUpgraded = upgraded };

        /// <summary>No exhibit or setting of this stand-in sets a flag that upgrades new cards.</summary>
        public void UpgradeNewDeckCardOnFlags(IEnumerable<Card> cards) { }

        UniqueRandomPool<CardConfig> CardPool(CardWeightTable table)
        {
            var pool = new UniqueRandomPool<CardConfig>();
            foreach (var config in Library.CardConfigs.Values)
            {
                float weight = table.WeightOf(config, Player.Id);
                if (weight > 0f)
                    pool.Add(config, weight);
            }
            return pool;
        }

        /// <summary>Enters the stage's entry station; then StationEntered fires.</summary>
        internal void EnterStage(int index)
        {
            _stageIndex = index;
            CurrentStation = CurrentStage.EntryStation;
            CurrentStation.Status = StationStatus.Entered;
            StationEntered.Execute(new StationEventArgs(CurrentStation));
        }

        static void Say(string text) => GameMaster.Log?.Invoke(text);
    }

    public sealed class PlayerUnit
    {
        internal PlayerUnit(string id) => Id = id;

        public string Id { get; }
        public List<Exhibit> Exhibits { get; } = new();

        public bool HasExhibit<T>() where T : Exhibit => Exhibits.Any(exhibit => exhibit is T);
    }

    public sealed class Stage
    {
        readonly GameRunController gameRun;

        internal Stage(GameRunController gameRun)
        {
            this.gameRun = gameRun;
            EntryStation = new EntryStation(this);
        }

        public EntryStation EntryStation { get; }

        /// <summary>An elite enemy's exhibit that the player doesn't hold yet.</summary>
        public Exhibit GetEliteEnemyExhibit() => Library.CreateExhibit(Library.EliteEnemyExhibits
            .Where(type => !gameRun.Player.Exhibits.Any(exhibit => exhibit.GetType() == type))
            .Sample(gameRun.GameRunEventRng));

        public Card[] GetShopToolCards(int count)
        {
            var pool = new UniqueRandomPool<CardConfig>();
            foreach (var config in Library.CardConfigs.Values.Where(config => config.Type == CardType.Tool))
                pool.Add(config, 1f);
            return pool.SampleMany(gameRun.CardRng, count, true).Select(config => new Card(config)).ToArray();
        }
    }

    public abstract class JadeBox
    {
        public GameRunController GameRun { get; private set; }

        internal void AddTo(GameRunController gameRun)
        {
            GameRun = gameRun;
            OnAdded();
        }

        protected virtual void OnAdded() { }

        protected void HandleGameRunEvent<T>(GameEvent<T> gameEvent, Action<T> handler) => gameEvent.Subscribe(handler);
    }

    public abstract class Exhibit
    {
        public string Id => GetType().Name;
        public ExhibitConfig Config { get; internal set; }
        public PlayerUnit Owner { get; internal set; }
    }

    public sealed class GameEvent<T>
    {
        event Action<T> Handlers;

        internal void Subscribe(Action<T> handler) => Handlers += handler;

        internal void Execute(T args) => Handlers?.Invoke(args);
    }

    public sealed class StationEventArgs
    {
        internal StationEventArgs(Station station) => Station = station;

        public Station Station { get; }
    }

    public sealed class StationReward
    {
        public Exhibit Exhibit { get; private set; }

        public static StationReward CreateExhibit(Exhibit exhibit) => new() { Exhibit = exhibit };
    }

    public sealed class InteractionViewer
    {
        /// <summary>The interaction that waits for the player's answer, if any.</summary>
        public Interaction Pending { get; private set; }

        /// <summary>Holds until the player answers.</summary>
        public IEnumerator View(Interaction interaction)
        {
            Pending = interaction;
            yield return new WaitUntil(() => interaction.SelectedCards != null);
            Pending = null;
        }
    }
}

namespace LBoL.Core.Stations
{
    public enum StationStatus { None, Entered, Complete, Exited }

    public abstract class Station
    {
        protected Station(Stage stage) => Stage = stage;

        public Stage Stage { get; }
        /// <summary>The player finishes a station (Complete), then leaves it (Exited).</summary>
        public StationStatus Status { get; set; }
        public List<StationReward> Rewards { get; } = new();
    }

    public sealed class EntryStation : Station
    {
        internal EntryStation(Stage stage) : base(stage) { }
    }
}

namespace LBoL.Core.Cards
{
    public sealed class Card
    {
        internal Card(CardConfig config) => Config = config;

        public CardConfig Config { get; }
        public bool IsUpgraded { get; internal set; }
        public bool CanUpgrade => !IsUpgraded && Config.Type != CardType.Tool;

        public override string ToString() => IsUpgraded ? Config.Id + "+" : Config.Id;
    }
}

namespace LBoL.Core.Randoms
{
    /// <summary>Weighted draws without repeats.</summary>
    public sealed class UniqueRandomPool<T>
    {
        readonly List<(T Item, float Weight)> entries = new();

        public void Add(T item, float weight) => entries.Add((item, weight));

        /// <summary>count different items, each drawn by weight from those left; exact asks for all count.</summary>
        public T[] SampleMany(RandomGen rng, int count, bool exact)
        {
            if (exact && count > entries.Count)
                throw new ArgumentOutOfRangeException(nameof(count));
            var left = entries.ToList();
            var drawn = new List<T>();
            while (drawn.Count < count && left.Count > 0)
            {
                float roll = rng.NextFloat() * left.Sum(entry => entry.Weight);
                int i = 0;
                while (i < left.Count - 1 && (roll -= left[i].Weight) >= 0f)
                    i++;
                drawn.Add(left[i].Item);
                left.RemoveAt(i);
            }
            return drawn.ToArray();
        }
    }

    public sealed class CardWeightTable
    {
        readonly RarityWeightTable rarity;
        readonly OwnerWeightTable owner;
        readonly CardTypeWeightTable cardType;

        public CardWeightTable(RarityWeightTable rarity, OwnerWeightTable owner, CardTypeWeightTable cardType)
        {
            this.rarity = rarity;
            this.owner = owner;
            this.cardType = cardType;
        }

        internal float WeightOf(CardConfig config, string playerId) =>
            rarity.WeightOf(config.Rarity) * owner.WeightOf(config.Owner, playerId) * cardType.WeightOf(config.Type);
    }

    public sealed class RarityWeightTable
    {
        readonly float common, uncommon, rare;

        RarityWeightTable(float common, float uncommon, float rare)
        {
            this.common = common;
            this.uncommon = uncommon;
            this.rare = rare;
        }

        public static readonly RarityWeightTable EnemyCard = new(0.6f, 0.35f, 0.05f);
        public static readonly RarityWeightTable EliteCard = new(0.4f, 0.45f, 0.15f);
        public static readonly RarityWeightTable OnlyRare = new(0f, 0f, 1f);

        internal float WeightOf(Rarity cardRarity) =>
            cardRarity == Rarity.Common ? common : cardRarity == Rarity.Uncommon ? uncommon : cardRarity == Rarity.Rare ? rare : 0f;
    }

    public sealed class OwnerWeightTable
    {
        /// <summary>The player's own cards and cards that belong to no one.</summary>
        public static readonly OwnerWeightTable Valid = new();

        internal float WeightOf(string cardOwner, string playerId) => cardOwner == null || cardOwner == playerId ? 1f : 0f;
    }

    public sealed class CardTypeWeightTable
    {
        /// <summary>Every card but tools, which the shop sells.</summary>
        public static readonly CardTypeWeightTable CanBeLoot = new();

        internal float WeightOf(CardType type) => type == CardType.Tool ? 0f : 1f;
    }
}

namespace LBoL.Core.Battle.Interactions
{
    public enum SelectedCardHandling { DoNothing }

    /// <summary>A choice of cards that the player answers.</summary>
    public abstract class Interaction
    {
        protected Interaction(IEnumerable<Card> cards, int min)
        {
            PendingCards = cards.ToList();
            Min = min;
        }

        public object Source { get; set; }
        public bool CanCancel { get; set; } = true;
        public bool IsCanceled { get; private set; }
        public string Description { get; set; }
        public IReadOnlyList<Card> PendingCards { get; }
        /// <summary>How many cards the player must take.</summary>
        public int Min { get; }
        public IReadOnlyList<Card> SelectedCards { get; private set; }

        public void Select(IEnumerable<Card> cards) => SelectedCards = cards.ToList();
    }

    public sealed class MiniSelectCardInteraction : Interaction
    {
        public MiniSelectCardInteraction(IEnumerable<Card> cards) : base(cards, 1) { }

        public Card SelectedCard => SelectedCards[0];
    }

    /// <summary>The player takes min cards; DoNothing leaves them where they are.</summary>
    public sealed class SelectCardInteraction : Interaction
    {
        public SelectCardInteraction(int min, int max, IEnumerable<Card> cards, SelectedCardHandling handling = SelectedCardHandling.DoNothing)
            : base(cards, min) { }
    }
}
