/*
 * Grants a ready-made mid-run setup when the player enters the entry station of the run's first
 * stage, then moves the run on past that stage. The handler registered in OnAdded starts one
 * coroutine, which works in order. It adds money and runs two rounds of Shining relic choices on
 * the reward panel. It then hands out elite relics and a fixed relic and offers card picks. It
 * adds tool cards, runs transform, upgrade and remove selections, and finally rewrites the stage
 * index. Money, relic samples and every count are rolled from DebutRng, while card rolls use
 * CardRng and transforms use GameRunEventRng.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using LBoL.Base;
using LBoL.Base.Extensions;
using LBoL.Core;
using LBoL.Core.Battle.Interactions;
using LBoL.Core.Cards;
using LBoL.Core.Randoms;
using LBoL.Core.Stations;
using LBoL.EntityLib.Exhibits.Adventure;
using LBoL.EntityLib.Exhibits.Normal;
using LBoL.EntityLib.Exhibits.Shining;
using LBoL.Presentation;
using LBoL.Presentation.UI;
using LBoL.Presentation.UI.Panels;
using UnityEngine;
using LBoLEntitySideloader.Attributes;

namespace StagePractice.JadeBoxes
{
	[EntityLogic(typeof(StagePracticeAct3JadeBoxDef))]
	public sealed class StagePracticeAct3JadeBox : JadeBox
	{
		protected override void OnAdded()
		{
			// The check on GameRun.Stages index 0 limits the setup to the entry station of the
			// first stage. Entry stations of later stages are ignored.
			HandleGameRunEvent(base.GameRun.StationEntered, delegate(StationEventArgs args)
			{
				EntryStation entryStation = args.Station as EntryStation;
				if (entryStation != null && base.GameRun.Stages.IndexOf(entryStation.Stage) == 0)
				{
					// The sequence waits on UI panels and interactions, so it runs as a coroutine
					// on GameMaster and spreads across frames.
					GameMaster.Instance.StartCoroutine(this.coroutine());
				}
			});
		}
		private IEnumerator coroutine()
		{
			base.GameRun.GainMoney(base.GameRun.DebutRng.NextInt(150, 225));

			var shiningW = new List<Type>();
			var shiningU = new List<Type>();
			var shiningB = new List<Type>();
			var shiningR = new List<Type>();
			var shiningG = new List<Type>();
			var shiningC = new List<Type>();
			var shiningP = new List<Type>();
			var shiningX = new List<Type>();
			var shiningO = new List<Type>();
			// Sorts every Shining relic type into buckets, walking the library in descending Index
			// order.
			foreach (var exhibitType in Library.EnumerateExhibitTypes().OrderByDescending(tc => tc.Item2.Index))
			{
				// A Shining relic goes to shiningO when its owner is one of the four listed names
				// and is not the current player. Relics owned by the current player or by any
				// other owner fall into neither branch and are dropped.
				if (exhibitType.Item2.Rarity == Rarity.Shining && exhibitType.Item2.Owner is not null && exhibitType.Item2.Owner != base.GameRun.Player.Id && (exhibitType.Item2.Owner == "Reimu" || exhibitType.Item2.Owner == "Marisa" || exhibitType.Item2.Owner == "Sakuya" || exhibitType.Item2.Owner == "Cirno"))
				{
					shiningO.Add(exhibitType.Item1);
				}
				else if (exhibitType.Item2.Rarity == Rarity.Shining && exhibitType.Item2.Owner is null)
				{
					if (exhibitType.Item2.BaseManaColor is ManaColor maybeColor)
					{
						// Each case uses continue, which moves the foreach on to the next type and
						// skips the shiningX add below. A null colour, or any colour not listed,
						// reaches shiningX instead.
						switch (maybeColor)
						{
							case ManaColor.White:
								shiningW.Add(exhibitType.Item1);
								continue;
							case ManaColor.Blue:
								shiningU.Add(exhibitType.Item1);
								continue;
							case ManaColor.Black:
								shiningB.Add(exhibitType.Item1);
								continue;
							case ManaColor.Red:
								shiningR.Add(exhibitType.Item1);
								continue;
							case ManaColor.Green:
								shiningG.Add(exhibitType.Item1);
								continue;
							case ManaColor.Colorless:
								shiningC.Add(exhibitType.Item1);
								continue;
							case ManaColor.Philosophy:
								shiningP.Add(exhibitType.Item1);
								continue;
							default:
								break;
						}
					}
					shiningX.Add(exhibitType.Item1);
				}
			}

			// round counts finished reward rounds. It starts at 1 and is 3 once both passes of the
			// loop below are done.
			int round = 1;
			for (int y = 1; y < 3; y++)
			{
				var outputL = new List<Exhibit>();

				// Only the first round opens with one relic from shiningO. It then adds two
				// colour-bucket relics, while the second round adds three, so each round ends with
				// exactly three entries in outputL.
				if (y == 1)
				{
					var Olist = shiningO.Select(t => Library.CreateExhibit(t));
					outputL.Add(Olist.Where(e => e.Owner != base.GameRun.Player).Sample(base.GameRun.DebutRng));
				}

				// Indices 0 to 7 match the order of the bucket array used below. A colour already
				// present in outputL gets weight 0.0001 instead of 1. If the shiningO relic is
				// Red, index 3 is then almost always drawn last and falls outside the two slots
				// used.
				var colorPool = new UniqueRandomPool<int>();
				colorPool.Add(0, outputL.Any(e => e.Config.BaseManaColor == ManaColor.White) ? 0.0001f : 1f);
				colorPool.Add(1, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Blue) ? 0.0001f : 1f);
				colorPool.Add(2, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Black) ? 0.0001f : 1f);
				colorPool.Add(3, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Red) ? 0.0001f : 1f);
				colorPool.Add(4, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Green) ? 0.0001f : 1f);
				colorPool.Add(5, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Colorless) ? 0.0001f : 1f);
				colorPool.Add(6, outputL.Any(e => e.Config.BaseManaColor == ManaColor.Philosophy) ? 0.0001f : 1f);
				colorPool.Add(7, outputL.Any(e => e.Config.BaseManaColor == null) ? 0.0001f : 1f);

				// Drawing all eight colour slots without repeats gives a random colour order, less
				// the colours whose pool holds no relic the player lacks; the loop below takes only
				// the first two or three, so one round never offers two relics of the same colour.
				var selection = colorPool.SampleMany(base.GameRun.DebutRng, 8, true)
					.Where(c => new[] { shiningW, shiningU, shiningB, shiningR, shiningG, shiningC, shiningP, shiningX }[c]
						.Any(t => !base.GameRun.Player.Exhibits.Any(e => e.GetType() == t))).ToArray();

				var count = (y == 1 ? 2 : 3);
				for (int j = 0; j < count; j++)
				{
					// When the sampled relic is already owned by the player, j is decremented so
					// the same colour slot is sampled again.
					switch (selection[j])
					{
						case 0:
							var Wlist = shiningW.Select(t => Library.CreateExhibit(t));
							var shiningWsample = Wlist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningWsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningWsample);
							}
							break;
						case 1:
							var Ulist = shiningU.Select(t => Library.CreateExhibit(t));
							var shiningUsample = Ulist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningUsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningUsample);
							}
							break;
						case 2:
							var Blist = shiningB.Select(t => Library.CreateExhibit(t));
							var shiningBsample = Blist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningBsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningBsample);
							}
							break;
						case 3:
							var Rlist = shiningR.Select(t => Library.CreateExhibit(t));
							var shiningRsample = Rlist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningRsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningRsample);
							}
							break;
						case 4:
							var Glist = shiningG.Select(t => Library.CreateExhibit(t));
							var shiningGsample = Glist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningGsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningGsample);
							}
							break;
						case 5:
							var Clist = shiningC.Select(t => Library.CreateExhibit(t));
							var shiningCsample = Clist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningCsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningCsample);
							}
							break;
						case 6:
							var Plist = shiningP.Select(t => Library.CreateExhibit(t));
							var shiningPsample = Plist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningPsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningPsample);
							}
							break;
						case 7:
							var Xlist = shiningX.Select(t => Library.CreateExhibit(t));
							var shiningXsample = Xlist.Sample(base.GameRun.DebutRng);
							if (base.GameRun.Player.Exhibits.Any(e => e.Id == shiningXsample.Id))
							{
								j--;
							}
							else
							{
								outputL.Add(shiningXsample);
							}
							break;
					}
				}

				// outputL always holds three relics at this point (one plus two, or three), so
				// indices 0 to 2 exist.
				base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(outputL[0]));
				base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(outputL[1]));
				base.GameRun.CurrentStation.Rewards.Add(StationReward.CreateExhibit(outputL[2]));
				UiManager.GetPanel<RewardPanel>().Show(new ShowRewardContent
				{
					Station = base.GameRun.CurrentStation,
					ShowNextButton = false
				});
				// Each reward widget gets a click handler. Once the panel shows two or fewer
				// widgets, it hides the panel and clears the station's remaining rewards. The wait
				// below then ends.
				UiManager.GetPanel<RewardPanel>()._rewardWidgets.Do(rw => rw.Click += delegate
				{
					if (UiManager.GetPanel<RewardPanel>()._rewardWidgets.Count <= 2)
					{
						UiManager.GetPanel<RewardPanel>().Hide();
						base.GameRun.CurrentStation.Rewards.Clear();
					}
				});
				// Waits first for the reward panel and then for the card panel to close before the
				// next round starts or the sequence moves on.
				yield return new WaitUntil(() => !UiManager.GetPanel<RewardPanel>().IsVisible);
				yield return new WaitUntil(() => !UiManager.GetPanel<ShowCardsPanel>().IsVisible);
				round++;
			}
			// round already equals 3 after the two passes, so this wait is met at once.
			yield return new WaitUntil(() => round == 3);

			// Grants four elite enemy relics, plus one more when the DebutRng roll returns 1, one
			// after another through GainExhibitRunner.
			for (int i = 0; i < 4 + base.GameRun.DebutRng.NextInt(0, 1); i++)
			{
				yield return base.GameRun.GainExhibitRunner(base.GameRun.CurrentStage.GetEliteEnemyExhibit());
			}

			yield return base.GameRun.GainExhibitRunner(Library.CreateExhibit<WaijieYouxiji>());

			// Nine picks, or ten when the roll returns 1, each from three cards at enemy-card
			// rarity. CanCancel is false, so SelectedCard is taken as the chosen card to add to
			// the deck.
			for (int i = 0; i < 9 + base.GameRun.DebutRng.NextInt(0, 1); i++)
			{
				Card[] cards2 = base.GameRun.RollCards(base.GameRun.CardRng, new CardWeightTable(RarityWeightTable.EnemyCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
				base.GameRun.UpgradeNewDeckCardOnFlags(cards2);
				MiniSelectCardInteraction interaction = new MiniSelectCardInteraction(cards2);
				interaction.Source = this;
				interaction.CanCancel = false;
				yield return base.GameRun.InteractionViewer.View(interaction);
				base.GameRun.AddDeckCards(new Card[]
				{
					interaction.SelectedCard
				});

				yield return new WaitForSeconds(0.5f);
			}
			// Two further picks use the same flow, but the weights allow only rare cards.
			for (int i = 0; i < 2; i++)
			{
				Card[] cards2 = base.GameRun.RollCards(base.GameRun.CardRng, new CardWeightTable(RarityWeightTable.OnlyRare, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), 3);
				base.GameRun.UpgradeNewDeckCardOnFlags(cards2);
				MiniSelectCardInteraction interaction = new MiniSelectCardInteraction(cards2);
				interaction.Source = this;
				interaction.CanCancel = false;
				yield return base.GameRun.InteractionViewer.View(interaction);
				base.GameRun.AddDeckCards(new Card[]
				{
					interaction.SelectedCard
				});

				yield return new WaitForSeconds(0.5f);
			}

			// Adds one shop tool card from the current stage, or two when the roll returns 1.
			base.GameRun.AddDeckCards(base.GameRun.CurrentStage.GetShopToolCards(1 + base.GameRun.DebutRng.NextInt(0, 1)), false);

			// The copy is used only to check that the base deck is not empty before the three
			// deck-editing steps.
			var baseDeck = base.GameRun.BaseDeck.ToList();

			if (baseDeck.Count > 0)
			{
				// The player must pick exactly this many cards. The roll is 1 or 2, and owning
				// ShijieSuipian adds 2, so a roll of 1 asks for 3 cards.
				int transformCardCnt = base.GameRun.DebutRng.NextInt(1, 2);
				if (base.GameRun.Player.HasExhibit<ShijieSuipian>())
				{
					transformCardCnt = transformCardCnt + 2;
				}
				SelectCardInteraction interaction = new SelectCardInteraction(transformCardCnt, transformCardCnt, base.GameRun.BaseDeckWithOutUnremovable, SelectedCardHandling.DoNothing);
				interaction.CanCancel = false;
				interaction.Description = "Choose a card to transform.";
				yield return base.GameRun.InteractionViewer.View(interaction);
				if (!interaction.IsCanceled)
				{
					var transformCards = new List<Card>();
					foreach (Card card in interaction.SelectedCards)
					{
						// One replacement is rolled per selected card with elite-card weights,
						// which keeps the count the same. The originals are removed first and the
						// replacements added after.
						transformCards.Add(base.GameRun.RollTransformCard(base.GameRun.GameRunEventRng, new CardWeightTable(RarityWeightTable.EliteCard, OwnerWeightTable.Valid, CardTypeWeightTable.CanBeLoot), false));
					}
					base.GameRun.RemoveDeckCards(interaction.SelectedCards, true);
					base.GameRun.AddDeckCards(transformCards, true);
				}

				yield return new WaitForSeconds(0.5f);

				// Upgrade choices come only from base deck cards with CanUpgrade, and the player
				// must select 4 or 5 of them.
				int upgradeCardCnt = base.GameRun.DebutRng.NextInt(4, 5);
				SelectCardInteraction interaction2 = new SelectCardInteraction(upgradeCardCnt, upgradeCardCnt, base.GameRun.BaseDeck.Where((Card card) => card.CanUpgrade), SelectedCardHandling.DoNothing);
				interaction2.CanCancel = false;
				interaction2.Description = "Choose a card to upgrade.";
				yield return base.GameRun.InteractionViewer.View(interaction2);
				if (!interaction2.IsCanceled)
				{
					base.GameRun.UpgradeDeckCards(interaction2.SelectedCards, true);
				}

				yield return new WaitForSeconds(0.5f);

				// Removal asks for 2 or 3 cards, raised by 2 when the player owns HouhuMen, drawn
				// from cards that are not unremovable.
				int removeCardCnt = base.GameRun.DebutRng.NextInt(2, 3);
				if (base.GameRun.Player.HasExhibit<HouhuMen>())
				{
					removeCardCnt = removeCardCnt + 2;
				}
				SelectCardInteraction interaction3 = new SelectCardInteraction(removeCardCnt, removeCardCnt, base.GameRun.BaseDeckWithOutUnremovable, SelectedCardHandling.DoNothing);
				interaction3.CanCancel = false;
				interaction3.Description = "Choose a card to remove.";
				yield return base.GameRun.InteractionViewer.View(interaction3);
				if (!interaction3.IsCanceled)
				{
					base.GameRun.RemoveDeckCards(interaction3.SelectedCards, true);
				}
			}

			// After the player leaves the station, the stage index is set to 1 before asking for
			// the next stage. The stage entered next is therefore taken relative to index 1 and
			// not the first stage.
			yield return new WaitUntil(() => base.GameRun.CurrentStation.Status == StationStatus.Exited);
			Singleton<GameMaster>.Instance.CurrentGameRun._stageIndex = 1;
			GameMaster.RequestEnterNextStage();
		}
	}
}
