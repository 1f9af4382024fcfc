// Replacement for the entity framework (LBoLEntitySideloader): registers a mod's jade box templates and
// their logic classes with the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LBoL.ConfigData;
using LBoL.Core;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace LBoLEntitySideloader
{
    public static class EntityManager
    {
        /// <summary>
        /// Registers each jade box template of the calling assembly, with its config, texts and the
        /// class marked as its logic. Not inlined, so the calling assembly is the mod's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterSelf()
        {
            // Only jade box templates are registered in this stub, while the framework's
            // RegisterSelf also registers its other template kinds, such as cards and exhibits.
            var types = Assembly.GetCallingAssembly().GetTypes();
            foreach (var definition in types.Where(t => !t.IsAbstract && typeof(JadeBoxTemplate).IsAssignableFrom(t)))
            {
                var template = (JadeBoxTemplate)Activator.CreateInstance(definition);
                var config = template.MakeConfig();
                config.Id = template.GetId().ToString();
                var texts = template.LoadLocalization().Texts;
                config.Name = (string)texts[nameof(JadeBoxConfig.Name)];
                config.Description = (string)texts[nameof(JadeBoxConfig.Description)];
                var logic = types.Single(t => t.GetCustomAttribute<EntityLogicAttribute>()?.DefinitionType == definition);
                Library.RegisterJadeBox(config, logic);
            }
        }
    }

    public sealed class IdContainer
    {
        readonly string id;

        IdContainer(string id) => this.id = id;

        public static implicit operator IdContainer(string id) => new(id);

        public override string ToString() => id;
    }

    public sealed class TemplateSequenceTable { }
}

namespace LBoLEntitySideloader.Entities
{
    public abstract class JadeBoxTemplate
    {
        public abstract IdContainer GetId();

        public abstract LocalizationOption LoadLocalization();

        public abstract JadeBoxConfig MakeConfig();

        public JadeBoxConfig DefaultConfig() => new() { Group = new List<string>() };
    }
}

namespace LBoLEntitySideloader.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntityLogicAttribute : Attribute
    {
        public EntityLogicAttribute(Type definitionType) => DefinitionType = definitionType;

        public Type DefinitionType { get; }
    }
}

namespace LBoLEntitySideloader.Resource
{
    public interface IResourceSource { }

    public sealed class EmbeddedSource : IResourceSource
    {
        /// <summary>
        /// The assembly is ignored in this stub, while the framework reads the mod's embedded
        /// resources from it.
        /// </summary>
        public EmbeddedSource(Assembly assembly) { }
    }

    public sealed class DirectorySource : IResourceSource
    {
        public DirectorySource(string folder) { }
    }

    public abstract class LocalizationOption
    {
        internal abstract IReadOnlyDictionary<string, object> Texts { get; }
    }

    /// <summary>Texts given in code, key to text; only English is played here.</summary>
    public sealed class DirectLocalization : LocalizationOption
    {
        public DirectLocalization(Dictionary<string, object> texts, Locale locale = Locale.En, Locale fallback = Locale.En) => Texts = texts;

        internal override IReadOnlyDictionary<string, object> Texts { get; }
    }
}
