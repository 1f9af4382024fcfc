/*
 * Gives a run a scripted head start when it enters the entry station of its first stage: money,
 * three rounds of Shining exhibit choices, a batch of elite exhibits, many card picks and deck
 * edits, and then a jump forward in the stage order. OnAdded only subscribes to the
 * station-entered event. The work runs as a coroutine on GameMaster, so it can pause while reward
 * panels and card interactions wait for the player. The coroutine first sorts Shining exhibit
 * types into per-color pools and a pool of other characters' exhibits. Each round then draws from
 * those pools using a weighted color order. The steps run strictly in sequence: each round waits
 * for its panel to close, and the stage jump comes only after every deck edit and once the station
 * reports it has been entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.Core;
using LBoL.Core.Cards;
using LBoL.Core.Randoms;
using LBoL.Core.Stations;
using LBoL.Core.Battle.Interactions;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.UI.Widgets;
using LBoL.EntityLib.Exhibits.Adventure;
using LBoL.EntityLib.Exhibits.Shining;
using LBoLEntitySideloader.Attributes;

namespace StagePractice.JadeBoxes
{
    /// <summary>
    /// The EntityLogic attribute pairs this logic class with its definition type for
    /// LBoLEntitySideloader.
    /// </summary>
    [EntityLogic(typeof(StagePracticeAct4JadeBoxDef))]
    public sealed class StagePracticeAct4JadeBox : JadeBox
    {
        /// <summary>
        /// Runs when the jade box joins the run; it only subscribes, so nothing happens until a
        /// station is entered.
        /// </summary>
        protected override void OnAdded()
        {
            HandleGameRunEvent(GameRun.StationEntered, delegate(StationEventArgs args)
            {
                // Acts only on an entry station whose stage sits at index 0 of the run's stages;
                // entry stations of later stages and other station kinds are ignored.
                if (args.Station is EntryStation && GameRun.Stages.IndexOf(args.Station.Stage) == 0)
                {
                    // A coroutine is needed because the setup waits on UI panels and player
                    // choices; it is started through GameMaster's StartCoroutine rather than from
                    // the jade box itself.
                    Singleton<GameMaster>.Instance.StartCoroutine(coroutine());
                }
            });
        }
        private System.Collections.IEnumerator coroutine()
        {
            // Starting money is drawn from DebutRng between 200 and 300; DebutRng also supplies
            // the counts and exhibit samples below.
            GameRun.GainMoney(GameRun.DebutRng.NextInt(200, 300));
            // Eight pools hold shared Shining exhibit types by base mana color: W, U, B, R, G,
            // colorless, philosophy, and X for any other value. shiningO holds Shining exhibits of
            // other characters.
            List<Type> shiningW = new List<Type>();
            List<Type> shiningU = new List<Type>();
            List<Type> shiningB = new List<Type>();
            List<Type> shiningR = new List<Type>();
            List<Type> shiningG = new List<Type>();
            List<Type> shiningC = new List<Type>();
            List<Type> shiningP = new List<Type>();
            List<Type> shiningX = new List<Type>();
            List<Type> shiningO = new List<Type>();
            // Sorting by descending Index fixes the order inside each pool, so a later Sample with
            // the same RNG state yields the same exhibit.
            foreach (var tc in Library.EnumerateExhibitTypes()
                .OrderByDescending(tc => tc.Item2.Index))
            {
                // An owned Shining exhibit enters shiningO only if its owner is one of the four
                // listed characters and not the current player; owned ones failing either test
                // also miss the else-if, because their Owner is not null, so they join no pool.
                if (tc.Item2.Rarity == Rarity.Shining && tc.Item2.Owner != null && tc.Item2.Owner != GameRun.Player.Id && (tc.Item2.Owner == "Reimu" || tc.Item2.Owner == "Marisa" || tc.Item2.Owner == "Sakuya" || tc.Item2.Owner == "Cirno"))
                {
                    shiningO.Add(tc.Item1);
                }
                else if (tc.Item2.Rarity == Rarity.Shining && tc.Item2.Owner == null)
                {
                    // Index order W=0 through X=7 must match the colorPool keys, the pool array in
                    // the selection filter, and the switch cases below.
                    switch (tc.Item2.BaseManaColor)
                    {
                        case ManaColor.White:
                            shiningW.Add(tc.Item1);
                            break;

                        case ManaColor.Blue:
                            shiningU.Add(tc.Item1);
                            break;

                        case ManaColor.Black:
                            shiningB.Add(tc.Item1);
                            break;

                        case ManaColor.Red:
                            shiningR.Add(tc.Item1);
                            break;

                        case ManaColor.Green:
                            shiningG.Add(tc.Item1);
                            break;

                        case ManaColor.Colorless:
                            shiningC.Add(tc.Item1);
                            break;

                        case ManaColor.Philosophy:
                            shiningP.Add(tc.Item1);
                            break;

                        default:// null
                            shiningX.Add(tc.Item1);
                            break;
                    }
                }
            }
            // Counts rounds; it reaches 4 after the third round and is checked after the loop.
            int round = 1;
            // Three rounds, each putting three Shining exhibits on the reward panel.
            for (int i = 1; i < 4; i++)
            {
                List<Exhibit> final = new List<Exhibit>();
                // Round 1 fills one of its three slots from the other-character pool, leaving two
                // slots for the color pools.
                if (i == 1)
                {
                    IEnumerable<Exhibit> Olist = from t in shiningO
                                                 select Library.CreateExhibit(t);
                    // final[0] in round 1 is one instance sampled from shiningO after dropping any
                    // whose Owner is the current player.
                    final.Add(Olist.Where(e => e.Owner != GameRun.Player).Sample(GameRun.DebutRng));
                }

                UniqueRandomPool<int> colorPool = new UniqueRandomPool<int>();
                // A color already present in final gets weight 0.0001 instead of 1, which pushes
                // it to the end of the weighted order. Only round 1 can have such a color, from
                // the other-character exhibit; in rounds 2 and 3 final is empty, so all eight
                // weights are 1. For example, if final[0] has base color Red, index 3 nearly
                // always sorts last and is used only when too few other colors pass the filter.
                colorPool.Add(0, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.White) ? 0.0001f : 1f);
                colorPool.Add(1, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Blue) ? 0.0001f : 1f);
                colorPool.Add(2, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Black) ? 0.0001f : 1f);
                colorPool.Add(3, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Red) ? 0.0001f : 1f);
                colorPool.Add(4, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Green) ? 0.0001f : 1f);
                colorPool.Add(5, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Colorless) ? 0.0001f : 1f);
                colorPool.Add(6, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Philosophy) ? 0.0001f : 1f);
                colorPool.Add(7, final.Any((Exhibit e) => e.Config.BaseManaColor == null) ? 0.0001f : 1f);
                // Draws all eight color indices without repeats, so selection is a weighted random
                // ordering, less the colors whose pool holds no exhibit the player lacks. Only the
                // first two or three entries are used.
                int[] selection = colorPool.SampleMany(GameRun.DebutRng, 8, true)
                    .Where(c => new[] { shiningW, shiningU, shiningB, shiningR, shiningG, shiningC, shiningP, shiningX }[c]
                        .Any(t => !GameRun.Player.Exhibits.Any(e => e.GetType() == t))).ToArray();
                // count is 2 in round 1 and 3 otherwise, and each finished j adds one exhibit, so
                // final holds three entries when the rewards are built.
                for (int j = 0, count = (i == 1) ? 2 : 3; j < count; j++)
                {
                    // selection[j] chooses the color pool; every case does the same thing with its
                    // own pool.
                    switch (selection[j])
                    {
                        case 0:
                            {
                                IEnumerable<Exhibit> Wlist = from t in shiningW
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Wlist.Sample(GameRun.DebutRng);
                                // If the sample is an exhibit the player already owns, j is
                                // decremented so the same slot retries the same color with a fresh
                                // sample. The selection filter ensures that pool has at least one
                                // type the player lacks, so a retry can succeed.
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 1:
                            {
                                IEnumerable<Exhibit> Ulist = from t in shiningU
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Ulist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 2:
                            {
                                IEnumerable<Exhibit> Blist = from t in shiningB
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Blist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 3:
                            {
                                IEnumerable<Exhibit> Rlist = from t in shiningR
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Rlist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 4:
                            {
                                IEnumerable<Exhibit> Glist = from t in shiningG
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Glist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 5:
                            {
                                IEnumerable<Exhibit> Clist = from t in shiningC
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Clist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 6:
                            {
                                IEnumerable<Exhibit> Plist = from t in shiningP
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Plist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;
                        case 7:
                            {
                                IEnumerable<Exhibit> Xlist = from t in shiningX
                                                             select Library.CreateExhibit(t);
                                Exhibit additem = Xlist.Sample(GameRun.DebutRng);
                                if (GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == additem.Id))
                                {
                                    j--;
                                }
                                else final.Add(additem);
                            }
                            break;

                    }

                }
                // The three exhibits become rewards of the current station, and the panel below
                // reads them from there.
                GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[0]));
                GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[1]));
                GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[2]));
                // The panel is shown with no next button; it is closed by the click handler
                // attached below.
                UiManager.GetPanel<RewardPanel>().Show(new ShowRewardContent
                {
                    Station = GameRun.CurrentStation,
                    ShowNextButton = false
                });
                // Do is HarmonyLib's extension that runs the delegate on each reward widget, here
                // attaching a click handler to every widget of this round.
                UiManager.GetPanel<RewardPanel>()._rewardWidgets.Do(delegate (RewardWidget rw)
                {
                    rw.Click += delegate
                    {
                        // Three widgets are shown, so this check is met once a click finds two or
                        // fewer on the panel. The panel is then hidden and the station's rewards
                        // cleared, which keeps the leftovers from appearing again beside the next
                        // round's three.
                        if (UiManager.GetPanel<RewardPanel>()._rewardWidgets.Count <= 2)
                        {
                            UiManager.GetPanel<RewardPanel>().Hide();
                            GameRun.CurrentStation.Rewards.Clear();
                        }
                    };
                });
                // Pauses until the reward panel is hidden and then until ShowCardsPanel is not
                // visible either, so rounds never overlap.
                yield return new WaitUntil(() => !UiManager.GetPanel<RewardPanel>().IsVisible);
                yield return new WaitUntil(() => !UiManager.GetPanel<ShowCardsPanel>().IsVisible);
                // round reaches 4 after the third round, which the wait below checks.
                round++;
            }
            // round is 4 once the loop has finished, so this wait returns at once.
            yield return new WaitUntil(() => round == 4);
            // Six or more exhibits come from the current stage's elite-enemy exhibit source. Each
            // GainExhibitRunner is awaited before the next gain starts.
            for (int i = 0, count = 6 + GameRun.DebutRng.NextInt(0, 2); i < count; i++)
            {
                yield return GameRun.GainExhibitRunner(GameRun.CurrentStage.GetEliteEnemyExhibit());
            }
            // Then one JingjieGanzhiyi exhibit is created directly from the library and gained.
            yield return GameRun.GainExhibitRunner(Library.CreateExhibit<JingjieGanzhiyi>());
            for (int i = 0, count = 12 + GameRun.DebutRng.NextInt(0, 2); i < count; i++)
            {
                // Twelve or more picks: each rolls three cards from CardRng with enemy-card rarity
                // weights, and the player must choose one without cancelling.
                Card[] cardRoll = GameRun.RollCards(GameRun.CardRng, new CardWeightTable(RarityWeightTable.EnemyCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
                // The rolled cards pass through UpgradeNewDeckCardOnFlags before they are offered.
                GameRun.UpgradeNewDeckCardOnFlags(cardRoll);
                MiniSelectCardInteraction interaction = new MiniSelectCardInteraction(cardRoll)
                {
                    Source = this,
                    CanCancel = false
                };
                yield return GameRun.InteractionViewer.View(interaction);
                // Only the chosen card of the three enters the deck; the other two are dropped.
                GameRun.AddDeckCards(new Card[] { interaction.SelectedCard });
                // The half-second pause separates one pick screen from the next.
                yield return new WaitForSeconds(0.5f);
            }
            for (int i = 0; i < 3; i++)
            {
                // Three more picks of the same shape follow, rolled with rare-only weights.
                Card[] cardRoll = GameRun.RollCards(GameRun.CardRng, new CardWeightTable(RarityWeightTable.OnlyRare, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
                GameRun.UpgradeNewDeckCardOnFlags(cardRoll);
                MiniSelectCardInteraction interaction = new MiniSelectCardInteraction(cardRoll)
                {
                    Source = this,
                    CanCancel = false
                };
                yield return GameRun.InteractionViewer.View(interaction);
                GameRun.AddDeckCards(new Card[] { interaction.SelectedCard });
                yield return new WaitForSeconds(0.5f);
            }
            // One or more shop tool cards from the current stage are added directly, with no
            // choice offered.
            GameRun.AddDeckCards(GameRun.CurrentStage.GetShopToolCards(1 + GameRun.DebutRng.NextInt(0, 2)));
            List<Card> baseDeck = GameRun.BaseDeck.ToList<Card>();
            // The transform, upgrade and remove steps all run only when the base deck has cards.
            if (baseDeck.Count > 0)
            {
                // The transform count starts at 1 or more from DebutRng and rises by 2 when the
                // player holds ShijieSuipian. It is passed as both minimum and maximum, so the
                // player must pick exactly that many removable base-deck cards.
                int transformCardCnt = GameRun.DebutRng.NextInt(1, 3);
                if (GameRun.Player.HasExhibit<ShijieSuipian>())
                {
                    transformCardCnt += 2;
                }
                SelectCardInteraction interactionTransform = new SelectCardInteraction(transformCardCnt, transformCardCnt, GameRun.BaseDeckWithOutUnremovable, SelectedCardHandling.DoNothing)
                {
                    CanCancel = false,
                    Description = "Choose a card to transform."
                };
                yield return GameRun.InteractionViewer.View(interactionTransform);
                if (!interactionTransform.IsCanceled)
                {
                    List<Card> transformCards = new List<Card>();
                    foreach (Card tcard in interactionTransform.SelectedCards)
                    {
                        // One replacement is rolled per selected card, using elite-card weights
                        // and GameRunEventRng. The replacements depend only on how many cards were
                        // chosen, not on which ones.
                        transformCards.Add(GameRun.RollTransformCard(GameRun.GameRunEventRng, new CardWeightTable(RarityWeightTable.EliteCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot)));
                    }
                    // The chosen cards leave the deck, and the rolled replacements are added in
                    // their place.
                    GameRun.RemoveDeckCards(interactionTransform.SelectedCards, true);
                    GameRun.AddDeckCards(transformCards, true);
                }
                yield return new WaitForSeconds(0.5f);
                // Six or more cards must be picked, only from upgradable base-deck cards, and all
                // picked cards are upgraded.
                int upgradeCardCnt = GameRun.DebutRng.NextInt(6, 8);
                SelectCardInteraction interactionUpgrade = new SelectCardInteraction(upgradeCardCnt, upgradeCardCnt, GameRun.BaseDeck.Where(card => card.CanUpgrade), SelectedCardHandling.DoNothing)
                {
                    CanCancel = false,
                    Description = "Choose a card to upgrade."
                };
                yield return GameRun.InteractionViewer.View(interactionUpgrade);
                if (!interactionUpgrade.IsCanceled)
                {
                    GameRun.UpgradeDeckCards(interactionUpgrade.SelectedCards, true);
                }
                yield return new WaitForSeconds(0.5f);
                // The removal count starts at 3 or more and rises by 2 with HouhuMen. Picks come
                // only from removable base-deck cards, and the exact count is required.
                int removeCardCnt = GameRun.DebutRng.NextInt(3, 5);
                if (GameRun.Player.HasExhibit<HouhuMen>())
                {
                    removeCardCnt += 2;
                }
                SelectCardInteraction interactionRemove = new SelectCardInteraction(removeCardCnt, removeCardCnt, GameRun.BaseDeckWithOutUnremovable, SelectedCardHandling.DoNothing)
                {
                    CanCancel = false,
                    Description = "Choose a card to remove."
                };
                yield return GameRun.InteractionViewer.View(interactionRemove);
                if (!interactionRemove.IsCanceled)
                {
                    GameRun.RemoveDeckCards(interactionRemove.SelectedCards, true);
                }
            }
            // Waits until the current station reports Entered before the stage is changed.
            yield return new WaitUntil(() => GameRun.CurrentStation.Status == StationStatus.Entered);
            // Sets the run's stage index to 2 directly on CurrentGameRun. The next-stage request
            // that follows then advances from the stage at that index instead of from the first
            // stage.
            Singleton<GameMaster>.Instance.CurrentGameRun._stageIndex = 2;
            GameMaster.RequestEnterNextStage();
            yield break;
        }
    }
}
