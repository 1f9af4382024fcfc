// Stand-in for the card game's library (LBoL.Core.Library) and its content: a small made-up set of
// characters, exhibits and cards, enough for every path of the mod to run, and the registered jade boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using LBoL.Base;
using LBoL.ConfigData;
using LBoL.EntityLib.Exhibits.Adventure;
using LBoL.EntityLib.Exhibits.Normal;
using LBoL.EntityLib.Exhibits.Shining;

namespace LBoL.Core
{
    public static class Library
    {
        static readonly Dictionary<Type, ExhibitConfig> exhibitConfigs = new();
        static readonly Dictionary<string, (JadeBoxConfig Config, Type Type)> jadeBoxes = new();

        internal static readonly Type[] EliteEnemyExhibits =
        {
            typeof(EliteExhibit1), typeof(EliteExhibit2), typeof(EliteExhibit3), typeof(EliteExhibit4),
            typeof(EliteExhibit5), typeof(EliteExhibit6), typeof(EliteExhibit7), typeof(EliteExhibit8),
        };

        internal static readonly Dictionary<string, (Type Exhibit, string Card)> Characters = new()
        {
            ["Reimu"] = (typeof(ReimuShining), "ReimuCharm"),
            ["Marisa"] = (typeof(MarisaShining), "MarisaBlast"),
            ["Sakuya"] = (typeof(SakuyaShining), "SakuyaKnives"),
            ["Cirno"] = (typeof(CirnoShining), "CirnoFreeze"),
        };

        internal static readonly Dictionary<string, CardConfig> CardConfigs = new[]
        {
            new CardConfig("Shot", Rarity.Common, CardType.Attack), new CardConfig("Guard", Rarity.Common, CardType.Defense),
            new CardConfig("Slash", Rarity.Common, CardType.Attack), new CardConfig("Parry", Rarity.Common, CardType.Defense),
            new CardConfig("Focus", Rarity.Common, CardType.Skill), new CardConfig("Barrage", Rarity.Uncommon, CardType.Attack),
            new CardConfig("Barrier", Rarity.Uncommon, CardType.Defense), new CardConfig("Insight", Rarity.Uncommon, CardType.Skill),
            new CardConfig("Spark", Rarity.Rare, CardType.Attack), new CardConfig("Fortress", Rarity.Rare, CardType.Defense),
            new CardConfig("Miracle", Rarity.Rare, CardType.Skill),
            new CardConfig("ReimuCharm", Rarity.Uncommon, CardType.Skill, "Reimu"),
            new CardConfig("MarisaBlast", Rarity.Uncommon, CardType.Attack, "Marisa"),
            new CardConfig("SakuyaKnives", Rarity.Uncommon, CardType.Attack, "Sakuya"),
            new CardConfig("CirnoFreeze", Rarity.Uncommon, CardType.Skill, "Cirno"),
            new CardConfig("Potion", Rarity.Common, CardType.Tool), new CardConfig("Bomb", Rarity.Common, CardType.Tool),
            new CardConfig("Scroll", Rarity.Common, CardType.Tool),
        }.ToDictionary(config => config.Id);

        static Library()
        {
            AddExhibits(Rarity.Shining, "Reimu", ManaColor.Red, typeof(ReimuShining));
            AddExhibits(Rarity.Shining, "Marisa", ManaColor.Black, typeof(MarisaShining));
            AddExhibits(Rarity.Shining, "Sakuya", ManaColor.Blue, typeof(SakuyaShining));
            AddExhibits(Rarity.Shining, "Cirno", ManaColor.Green, typeof(CirnoShining));
            AddExhibits(Rarity.Shining, null, ManaColor.White, typeof(ShiningWhite1), typeof(ShiningWhite2), typeof(ShiningWhite3));
            AddExhibits(Rarity.Shining, null, ManaColor.Blue, typeof(ShiningBlue1), typeof(ShiningBlue2), typeof(ShiningBlue3));
            AddExhibits(Rarity.Shining, null, ManaColor.Black, typeof(ShiningBlack1), typeof(ShiningBlack2), typeof(ShiningBlack3));
            AddExhibits(Rarity.Shining, null, ManaColor.Red, typeof(ShiningRed1), typeof(ShiningRed2), typeof(ShiningRed3));
            AddExhibits(Rarity.Shining, null, ManaColor.Green, typeof(ShiningGreen1), typeof(ShiningGreen2), typeof(ShiningGreen3));
            AddExhibits(Rarity.Shining, null, ManaColor.Colorless, typeof(ShiningColorless1), typeof(ShiningColorless2), typeof(ShijieSuipian));
            AddExhibits(Rarity.Shining, null, ManaColor.Philosophy, typeof(ShiningPhilosophy1), typeof(ShiningPhilosophy2), typeof(ShiningPhilosophy3));
            AddExhibits(Rarity.Shining, null, null, typeof(ShiningPlain1), typeof(ShiningPlain2), typeof(HouhuMen));
            AddExhibits(Rarity.Rare, null, null, typeof(WaijieYanjing), typeof(WaijieYouxiji), typeof(JingjieGanzhiyi));
            AddExhibits(Rarity.Common, null, null, EliteEnemyExhibits);
        }

        static void AddExhibits(Rarity rarity, string owner, ManaColor? color, params Type[] types)
        {
            foreach (var type in types)
                exhibitConfigs.Add(type, new ExhibitConfig(exhibitConfigs.Count, rarity, owner, color));
        }

        /// <summary>Five Shot, four Guard and the character's own card.</summary>
        internal static IEnumerable<CardConfig> StartingDeck(string characterCard) =>
            Enumerable.Repeat("Shot", 5).Concat(Enumerable.Repeat("Guard", 4)).Append(characterCard).Select(id => CardConfigs[id]);

        public static IEnumerable<(Type, ExhibitConfig)> EnumerateExhibitTypes() => exhibitConfigs.Select(pair => (pair.Key, pair.Value));

        public static Exhibit CreateExhibit(Type type)
        {
            var exhibit = (Exhibit)Activator.CreateInstance(type);
            exhibit.Config = exhibitConfigs[type];
            return exhibit;
        }

        public static T CreateExhibit<T>() where T : Exhibit => (T)CreateExhibit(typeof(T));

        internal static void RegisterJadeBox(JadeBoxConfig config, Type type) => jadeBoxes[config.Id] = (config, type);

        public static IEnumerable<JadeBoxConfig> EnumerateJadeBoxConfigs() => jadeBoxes.Values.Select(jadeBox => jadeBox.Config);

        public static JadeBox CreateJadeBox(string id) => jadeBoxes.TryGetValue(id, out var jadeBox)
            ? (JadeBox)Activator.CreateInstance(jadeBox.Type)
            : throw new ArgumentException($"Unknown jade box {id}.");
    }
}

namespace LBoL.EntityLib.Exhibits.Shining
{
    using LBoL.Core;

    public sealed class ReimuShining : Exhibit { }
    public sealed class MarisaShining : Exhibit { }
    public sealed class SakuyaShining : Exhibit { }
    public sealed class CirnoShining : Exhibit { }
    public sealed class ShiningWhite1 : Exhibit { }
    public sealed class ShiningWhite2 : Exhibit { }
    public sealed class ShiningWhite3 : Exhibit { }
    public sealed class ShiningBlue1 : Exhibit { }
    public sealed class ShiningBlue2 : Exhibit { }
    public sealed class ShiningBlue3 : Exhibit { }
    public sealed class ShiningBlack1 : Exhibit { }
    public sealed class ShiningBlack2 : Exhibit { }
    public sealed class ShiningBlack3 : Exhibit { }
    public sealed class ShiningRed1 : Exhibit { }
    public sealed class ShiningRed2 : Exhibit { }
    public sealed class ShiningRed3 : Exhibit { }
    public sealed class ShiningGreen1 : Exhibit { }
    public sealed class ShiningGreen2 : Exhibit { }
    public sealed class ShiningGreen3 : Exhibit { }
    public sealed class ShiningColorless1 : Exhibit { }
    public sealed class ShiningColorless2 : Exhibit { }
    public sealed class ShiningPhilosophy1 : Exhibit { }
    public sealed class ShiningPhilosophy2 : Exhibit { }
    public sealed class ShiningPhilosophy3 : Exhibit { }
    public sealed class ShiningPlain1 : Exhibit { }
    public sealed class ShiningPlain2 : Exhibit { }
    /// <summary>The mod gives its holder two more transforms.</summary>
    public sealed class ShijieSuipian : Exhibit { }
    /// <summary>The mod gives its holder two more removals.</summary>
    public sealed class HouhuMen : Exhibit { }
}

namespace LBoL.EntityLib.Exhibits.Adventure
{
    using LBoL.Core;

    public sealed class WaijieYanjing : Exhibit { }
    public sealed class WaijieYouxiji : Exhibit { }
    public sealed class JingjieGanzhiyi : Exhibit { }
}

namespace LBoL.EntityLib.Exhibits.Normal
{
    using LBoL.Core;

    public sealed class EliteExhibit1 : Exhibit { }
    public sealed class EliteExhibit2 : Exhibit { }
    public sealed class EliteExhibit3 : Exhibit { }
    public sealed class EliteExhibit4 : Exhibit { }
    public sealed class EliteExhibit5 : Exhibit { }
    public sealed class EliteExhibit6 : Exhibit { }
    public sealed class EliteExhibit7 : Exhibit { }
    public sealed class EliteExhibit8 : Exhibit { }
}
