/*
 * Registers a jade box with the LBoL entity sideloader, which uses the three overrides: an
 * identifier, a localization table of English name and description strings, and a config built
 * from defaults with its group set.
 */
using System.Collections.Generic;
using LBoL.ConfigData;
using LBoL.Core;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace StagePractice.JadeBoxes
{
    public sealed class StagePracticeAct4JadeBoxDef : JadeBoxTemplate
    {
        public override IdContainer GetId()
        {
            return "StagePracticeAct4JadeBox";
        }

        public override LocalizationOption LoadLocalization()
        {
            var dictionary = new Dictionary<string, object>
            {
                { "Name", "Stage Practice-Act 4-" },
                { "Description", "Start the game on Act 4. Allows you to choose additional bonuses." }
            };

            return new DirectLocalization(dictionary, Locale.En, Locale.En);
        }

        public override JadeBoxConfig MakeConfig()
        {
            var config = DefaultConfig();
            // Assigning a new list replaces any groups that DefaultConfig set, leaving
            // "StagePractice" as the only group.
            config.Group = new List<string> { "StagePractice" };

            return config;
        }
    }
}
