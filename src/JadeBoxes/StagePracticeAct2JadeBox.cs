/*
 * When the run enters the entry station of its first stage, this jade box runs a scripted start-up
 * sequence. It grants money and offers three Shining exhibits as station rewards, then gives elite
 * exhibits and a fixed exhibit. It then offers card picks and shop tool cards, and finally asks
 * the player to transform, upgrade and remove deck cards. OnAdded only registers the station
 * listener. The coroutine does the rest in order, pausing on the reward panel, interaction views
 * and short delays so each step finishes before the next opens. When the station completes, the
 * coroutine sets the stage index to 0 and requests the next stage.
 */
using HarmonyLib;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.Core;
using LBoL.Core.Battle.Interactions;
using LBoL.Core.Cards;
using LBoL.Core.Randoms;
using LBoL.Core.Stations;
using LBoL.EntityLib.Exhibits.Adventure;
using LBoL.EntityLib.Exhibits.Shining;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using LBoL.Presentation.UI.Widgets;
using LBoLEntitySideloader.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StagePractice.JadeBoxes
{
    /// <summary>
    /// Links this logic class to its definition type through the sideloader attribute.
    /// </summary>
    [EntityLogic(typeof(StagePracticeAct2JadeBoxDef))]
    public sealed class StagePracticeAct2JadeBox : JadeBox
    {
        /// <summary>
        /// Subscribes to StationEntered through HandleGameRunEvent. The handler filters stations
        /// and starts the coroutine on the GameMaster instance, because Unity coroutines need a
        /// MonoBehaviour host.
        /// </summary>
        protected override void OnAdded()
        {
            base.HandleGameRunEvent<StationEventArgs>(base.GameRun.StationEntered, delegate (StationEventArgs args)
            {
                // Only the entry station of the stage at index 0 qualifies. Entry stations of
                // later stages, and every other station, do nothing.
                if (args.Station is EntryStation && base.GameRun.Stages.IndexOf(args.Station.Stage) == 0)
                {
                    Singleton<GameMaster>.Instance.StartCoroutine(coroutine());
                }
            });
        }
        private IEnumerator coroutine()
        {
            // Starting gold is a random amount in the 100 to 150 range. It is drawn from DebutRng,
            // like most random choices in this coroutine.
            base.GameRun.GainMoney(base.GameRun.DebutRng.NextInt(100, 150));
            // Nine buckets of Shining exhibit types. W, U, B, R, G, C and P hold ownerless
            // exhibits by base mana colour. X holds any other colour, and O holds exhibits
            // belonging to one of four named characters other than the player.
            List<Type> shiningW = new();
            List<Type> shiningU = new();
            List<Type> shiningB = new();
            List<Type> shiningR = new();
            List<Type> shiningG = new();
            List<Type> shiningC = new();
            List<Type> shiningP = new();
            List<Type> shiningX = new();
            List<Type> shiningO = new();
            // Sorting by Index descending gives each bucket a fixed order, so a Sample on DebutRng
            // picks by position in that order.
            foreach (var exhibitType in from tc in Library.EnumerateExhibitTypes()
                                orderby tc.Item2.Index descending
                                select tc)
            {
                // A Shining exhibit owned by one of the four listed characters goes to O, unless
                // the player is that character. Shining exhibits owned by the player or by any
                // unlisted owner match neither branch and are left out entirely.
                if (exhibitType.Item2.Rarity == Rarity.Shining && exhibitType.Item2.Owner != null && exhibitType.Item2.Owner != base.GameRun.Player.Id &&
                    (exhibitType.Item2.Owner == "Reimu" || exhibitType.Item2.Owner == "Marisa" || exhibitType.Item2.Owner == "Sakuya" || exhibitType.Item2.Owner == "Cirno"))
                {
                    shiningO.Add(exhibitType.Item1);
                    continue;
                }
                else if (exhibitType.Item2.Rarity == Rarity.Shining && exhibitType.Item2.Owner == null)
                {
                    // A null base colour, or any colour not named in a case, falls to default and
                    // lands in shiningX.
                    switch (exhibitType.Item2.BaseManaColor)
                    {
                        case ManaColor.White:
                            {
                                shiningW.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Blue:
                            {
                                shiningU.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Black:
                            {
                                shiningB.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Red:
                            {
                                shiningR.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Green:
                            {
                                shiningG.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Colorless:
                            {
                                shiningC.Add(exhibitType.Item1);
                                break;
                            }
                        case ManaColor.Philosophy:
                            {
                                shiningP.Add(exhibitType.Item1);
                                break;
                            }
                        default:
                            {
                                shiningX.Add(exhibitType.Item1);
                                break;
                            }
                    }
                }
            }
            // count is raised once per pass of the loop below. That loop runs a single time, so
            // count reaches 2 and the wait after it passes at once.
            int count = 1;
            // The loop body runs only for i == 1. Code guarded by i == 1 always applies, and the
            // three-pick branch of the j bound is never used.
            for (int i = 1; i < 2; i++)
            {
                // final collects the exhibits to offer: one other-character exhibit first, then
                // one per chosen colour.
                List<Exhibit> final = new List<Exhibit>();
                if (i == 1)
                {
                    // Creates an instance for every O type and samples one whose Owner is not the
                    // current player. This exhibit becomes final[0].
                    IEnumerable<Exhibit> Olist = from t in shiningO
                                                 select Library.CreateExhibit(t);
                    final.Add((from e in Olist
                                    where e.Owner != base.GameRun.Player
                                    select e).Sample(base.GameRun.DebutRng));
                }
                // Keys 0 to 7 stand for the W, U, B, R, G, C, P and X buckets in that order. A
                // colour already present in final gets weight 0.0001 instead of 1, so it almost
                // surely comes last in the draw. For example, if final[0] is Red, key 3 sorts
                // behind the seven keys that each weigh 1.
                UniqueRandomPool<int> colorPool = new UniqueRandomPool<int>();
                colorPool.Add(0, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.White) ? 0.0001f : 1f);
                colorPool.Add(1, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Blue) ? 0.0001f : 1f);
                colorPool.Add(2, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Black) ? 0.0001f : 1f);
                colorPool.Add(3, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Red) ? 0.0001f : 1f);
                colorPool.Add(4, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Green) ? 0.0001f : 1f);
                colorPool.Add(5, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Colorless) ? 0.0001f : 1f);
                colorPool.Add(6, final.Any((Exhibit e) => e.Config.BaseManaColor == ManaColor.Philosophy) ? 0.0001f : 1f);
                // Key 7 is down-weighted only for a null base colour, while shiningX also receives
                // listed-but-unhandled colours through the default case.
                colorPool.Add(7, (final.Any((Exhibit e) => e.Config.BaseManaColor == null)) ? 0.0001f : 1f);
                // Draws all eight indices without replacement in weighted order, then drops each
                // colour whose list holds no exhibit the player lacks; only the first two of the rest
                // are used when i == 1, the first three otherwise.
                int[] selection = colorPool.SampleMany(base.GameRun.DebutRng, 8, true)
                    .Where((int c) => new[] { shiningW, shiningU, shiningB, shiningR, shiningG, shiningC, shiningP, shiningX }[c]
                        .Any((Type t) => !base.GameRun.Player.Exhibits.Any((Exhibit e) => e.GetType() == t))).ToArray();
                // With i == 1 this adds two colour picks to the O pick, making the three exhibits
                // that the reward step reads by index. Each pick uses a different colour, because
                // the keys in selection are distinct.
                for (int j = 0; j < (i == 1 ? 2 : 3); j++)
                {
                    // Every case follows the same pattern. It builds instances of all types in
                    // that colour's bucket, samples one, and compares its Id against the player's
                    // exhibits. On a match, j is decremented and the same slot is retried with a
                    // fresh sample from the same colour. The colour buckets hold only ownerless
                    // exhibits, so a colour pick never duplicates the O pick.
                    switch (selection[j])
                    {
                        case 0:
                            {
                                // Each retry creates a new instance for every type in the bucket
                                // before sampling, not just for the chosen one.
                                IEnumerable<Exhibit> Wlist = from t in shiningW
                                                             select Library.CreateExhibit(t);
                                var exhibit = Wlist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    // The colour still holds an exhibit the player lacks (see
                                    // selection), so the retries end.
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 1:
                            {
                                IEnumerable<Exhibit> Ulist = from t in shiningU
                                                             select Library.CreateExhibit(t);
                                var exhibit = Ulist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 2:
                            {
                                IEnumerable<Exhibit> Blist = from t in shiningB
                                                             select Library.CreateExhibit(t);
                                var exhibit = Blist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 3:
                            {
                                IEnumerable<Exhibit> Rlist = from t in shiningR
                                                             select Library.CreateExhibit(t);
                                var exhibit = Rlist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 4:
                            {
                                IEnumerable<Exhibit> Glist = from t in shiningG
                                                             select Library.CreateExhibit(t);
                                var exhibit = Glist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 5:
                            {
                                IEnumerable<Exhibit> Clist = from t in shiningC
                                                             select Library.CreateExhibit(t);
                                var exhibit = Clist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 6:
                            {
                                IEnumerable<Exhibit> Plist = from t in shiningP
                                                             select Library.CreateExhibit(t);
                                var exhibit = Plist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                        case 7:
                            {
                                IEnumerable<Exhibit> Xlist = from t in shiningX
                                                             select Library.CreateExhibit(t);
                                var exhibit = Xlist.Sample(base.GameRun.DebutRng);
                                if (base.GameRun.Player.Exhibits.Any((Exhibit e) => e.Id == exhibit.Id))
                                {
                                    j--;
                                    continue;
                                }
                                else final.Add(exhibit);
                                break;
                            }
                    }
                }
                // The three exhibits become exhibit rewards on the current station, in the order
                // they were picked.
                base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[0]));
                base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[1]));
                base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(final[2]));
                // The station's rewards are shown without the next button, so the panel has no
                // exit through that button.
                UiManager.GetPanel<RewardPanel>().Show(new ShowRewardContent
                {
                    Station = base.GameRun.CurrentStation,
                    ShowNextButton = false
                });
                // Attaches a click handler to each reward widget. On a click, if the panel lists
                // two or fewer widgets, the handler hides the panel and clears the station's
                // rewards, dropping the exhibits not taken.
                UiManager.GetPanel<RewardPanel>()._rewardWidgets.Do(delegate (RewardWidget rw)
                {
                    rw.Click += delegate
                    {
                        if (UiManager.GetPanel<RewardPanel>()._rewardWidgets.Count <= 2)
                        {
                            UiManager.GetPanel<RewardPanel>().Hide();
                            base.GameRun.CurrentStation.Rewards.Clear();
                        }
                    };
                });
                // The coroutine resumes only after the reward panel closes, then also waits for
                // the card display panel to close. This keeps the following gains and picks from
                // opening over either panel.
                yield return new WaitUntil(() => !UiManager.GetPanel<RewardPanel>().IsVisible);
                yield return new WaitUntil(() => !UiManager.GetPanel<ShowCardsPanel>().IsVisible);
                count++;
            }
            // This passes at once after the single loop pass, because count is already 2.
            yield return new WaitUntil(() => count == 2);
            // NextInt(0, 0) adds nothing, so the loop runs twice. Each pass gains an elite enemy
            // exhibit from the current stage and waits for its runner to finish before the next.
            for (int i = 0; i < 2 + base.GameRun.DebutRng.NextInt(0, 0); i++)
            {
                yield return base.GameRun.GainExhibitRunner(base.GameRun.CurrentStage.GetEliteEnemyExhibit(), false, null);
            }
            // A fixed WaijieYanjing exhibit is granted after the elite exhibits.
            yield return base.GameRun.GainExhibitRunner(Library.CreateExhibit<WaijieYanjing>());
            // Six rounds, each rolling three cards from the enemy-card rarity table on CardRng.
            // Any new-card upgrade flags are applied before display, so the shown cards match what
            // is added. CanCancel is false, so every round needs a choice, and the chosen card
            // goes into the deck.
            for (int i = 0; i < 6 + base.GameRun.DebutRng.NextInt(0, 0); i++)
            {
                Card[] cardRoll = base.GameRun.RollCards(base.GameRun.CardRng, new CardWeightTable(RarityWeightTable.EnemyCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
                base.GameRun.UpgradeNewDeckCardOnFlags(cardRoll);
                MiniSelectCardInteraction miniSelectCardInteraction = new MiniSelectCardInteraction(cardRoll)
                {
                    Source = this,
                    CanCancel = false
                };
                yield return base.GameRun.InteractionViewer.View(miniSelectCardInteraction);
                base.GameRun.AddDeckCards(new Card[1] { miniSelectCardInteraction.SelectedCard }, isNew: false);
                yield return new WaitForSeconds(0.5f);
            }
            // One further round with the same flow, but the roll uses only rare cards.
            for (int i = 0; i < 1; i++)
            {
                var cardRoll = base.GameRun.RollCards(base.GameRun.CardRng, new CardWeightTable(RarityWeightTable.OnlyRare, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
                base.GameRun.UpgradeNewDeckCardOnFlags(cardRoll);
                MiniSelectCardInteraction miniSelectCardInteraction = new MiniSelectCardInteraction(cardRoll)
                {
                    Source = this,
                    CanCancel = false
                };
                yield return base.GameRun.InteractionViewer.View(miniSelectCardInteraction);
                base.GameRun.AddDeckCards(new Card[1] { miniSelectCardInteraction.SelectedCard }, isNew: false);
                yield return new WaitForSeconds(0.5f);
            }
            // Adds one shop tool card from the current stage, since NextInt(0, 0) adds zero.
            base.GameRun.AddDeckCards(base.GameRun.CurrentStage.GetShopToolCards(1 + base.GameRun.DebutRng.NextInt(0, 0)), isNew: false);
            //transform
            List<Card> deck = base.GameRun.BaseDeck.ToList();
            if (deck.Count > 0)
            {
                // Transforms one card, or three if the player holds ShijieSuipian. Because the
                // minimum and maximum are equal, exactly that many cards must be chosen from the
                // removable cards.
                int transformCardCnt = base.GameRun.DebutRng.NextInt(1, 1);
                if (base.GameRun.Player.HasExhibit<ShijieSuipian>())
                {
                    transformCardCnt += 2;
                }
                SelectCardInteraction selectCardInteraction = new SelectCardInteraction(transformCardCnt, transformCardCnt, base.GameRun.BaseDeckWithOutUnremovable)
                {
                    CanCancel = false,
                    Description = "Choose a card to transform."
                };
                yield return base.GameRun.InteractionViewer.View(selectCardInteraction);
                if (!selectCardInteraction.IsCanceled)
                {
                    List<Card> transformCards = new();
                    // Rolls one replacement per selected card from the elite-card rarity table on
                    // GameRunEventRng. The replacement does not depend on which card it replaces.
                    // The selected cards are removed before the replacements are added.
                    foreach (var card in selectCardInteraction.SelectedCards)
                    {
                        transformCards.Add(base.GameRun.RollTransformCard(base.GameRun.GameRunEventRng, new CardWeightTable(RarityWeightTable.EliteCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot)));
                    }
                    base.GameRun.RemoveDeckCards(selectCardInteraction.SelectedCards, true);
                    base.GameRun.AddDeckCards(transformCards, true);
                }
                yield return new WaitForSeconds(0.5f);
                // Exactly two cards must be chosen for upgrading, and only cards whose CanUpgrade
                // is true are offered.
                int upgradeCardCnt = base.GameRun.DebutRng.NextInt(2, 2);
                SelectCardInteraction selectCardInteraction2 = new SelectCardInteraction(upgradeCardCnt, upgradeCardCnt, base.GameRun.BaseDeck.Where((Card card) => card.CanUpgrade))
                {
                    CanCancel = false,
                    Description = "Choose a card to upgrade."
                };
                yield return base.GameRun.InteractionViewer.View(selectCardInteraction2);
                if (!selectCardInteraction2.IsCanceled)
                {
                    base.GameRun.UpgradeDeckCards(selectCardInteraction2.SelectedCards, true);
                }
                yield return new WaitForSeconds(0.5f);
                // Removes one card, or three if the player holds HouhuMen, chosen from the
                // removable cards.
                int removeCardCnt = base.GameRun.DebutRng.NextInt(1, 1);
                if (base.GameRun.Player.HasExhibit<HouhuMen>())
                {
                    removeCardCnt += 2;
                }
                SelectCardInteraction selectCardInteraction3 = new SelectCardInteraction(removeCardCnt, removeCardCnt, base.GameRun.BaseDeckWithOutUnremovable)
                {
                    CanCancel = false,
                    Description = "Choose a card to remove."
                };
                yield return base.GameRun.InteractionViewer.View(selectCardInteraction3);
                if (!selectCardInteraction3.IsCanceled)
                {
                    base.GameRun.RemoveDeckCards(selectCardInteraction3.SelectedCards, true);
                }
            }

            // The coroutine does not mark the station complete itself; it waits for the game to do
            // so before moving on.
            yield return new WaitUntil(() => base.GameRun.CurrentStation.Status == StationStatus.Complete);
            // Sets the run's stage index back to the first stage just before the next-stage
            // request.
            Singleton<GameMaster>.Instance.CurrentGameRun._stageIndex = 0;
            GameMaster.RequestEnterNextStage();
        }
    }
}
