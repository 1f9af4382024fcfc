// Stand-in for the card game's base library and config tables (LBoL.Base, LBoL.ConfigData): rarities,
// mana colours, the seeded random streams, the singleton base and the configs the mod reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LBoL.Base
{
    public enum Rarity { Common, Uncommon, Rare, Shining }

    public enum ManaColor { White, Blue, Black, Red, Green, Colorless, Philosophy }

    public enum CardType { Attack, Defense, Skill, Tool }

    /// <summary>A seeded random stream.</summary>
    public sealed class RandomGen
    {
        readonly System.Random random;

        public RandomGen(ulong seed) => random = new System.Random(unchecked((int)seed ^ (int)(seed >> 32)));

        /// <summary>A whole number from min to max, both included.</summary>
        public int NextInt(int min, int max) => random.Next(min, max + 1);

        internal float NextFloat() => (float)random.NextDouble();
    }

    /// <summary>The one instance of a game component, made on first use.</summary>
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
    {
        static T instance;

        public static T Instance => instance ??= new GameObject().AddComponent<T>();
    }
}

namespace LBoL.Base.Extensions
{
    public static class CollectionsExtensions
    {
        /// <summary>One item, each with even odds.</summary>
        public static T Sample<T>(this IEnumerable<T> source, RandomGen rng)
        {
            var items = source.ToList();
            return items[rng.NextInt(0, items.Count - 1)];
        }
    }
}

namespace LBoL.ConfigData
{
    using LBoL.Base;

    public sealed class JadeBoxConfig
    {
        public string Id { get; set; }
        public List<string> Group { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public sealed class ExhibitConfig
    {
        public ExhibitConfig(int index, Rarity rarity, string owner, ManaColor? baseManaColor)
        {
            Index = index;
            Rarity = rarity;
            Owner = owner;
            BaseManaColor = baseManaColor;
        }

        public int Index { get; }
        public Rarity Rarity { get; }
        /// <summary>The character the exhibit belongs to, or null.</summary>
        public string Owner { get; }
        public ManaColor? BaseManaColor { get; }
    }

    public sealed class CardConfig
    {
        public CardConfig(string id, Rarity rarity, CardType type, string owner = null)
        {
            Id = id;
            Rarity = rarity;
            Type = type;
            Owner = owner;
        }

        public string Id { get; }
        public Rarity Rarity { get; }
        public CardType Type { get; }
        public string Owner { get; }
    }
}
