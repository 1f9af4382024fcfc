/*
 * Declares a run modifier box through the entity sideloader's template. It supplies a fixed ID,
 * English name and description text, and a configuration built from the template defaults. The
 * only field it changes is the group, which is set to a single group name.
 */
using System.Collections.Generic;
using LBoL.ConfigData;
using LBoL.Core;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace StagePractice.JadeBoxes;

public sealed class StagePracticeAct2JadeBoxDef : JadeBoxTemplate
{
    public override IdContainer GetId()
    {
        return "StagePracticeAct2JadeBox";
    }

    public override LocalizationOption LoadLocalization()
    {
        // The dictionary keys come from nameof, so they stay in step with JadeBoxConfig's property
        // names if those are renamed.
        return new DirectLocalization(
            new Dictionary<string, object>
            {
                {nameof(JadeBoxConfig.Name), "Stage Practice-Act 2-"},
                {nameof(JadeBoxConfig.Description), "Start the game on Act 2. Allows you to choose additional bonuses."}
            },
            Locale.En,
            Locale.En
            );
    }
    
    public override JadeBoxConfig MakeConfig() 
    {
        var config = DefaultConfig();
        // This replaces whatever group list DefaultConfig produced with a new one-element list.
        config.Group = new List<string> {"StagePractice"};

        return config;
    }
}
