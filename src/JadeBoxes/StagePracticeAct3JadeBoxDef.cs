/*
 * Registers a jade box definition whose id, English name and description come from fixed strings,
 * and whose config starts from the template defaults with only its group list replaced.
 */
using System.Collections.Generic;
using LBoL.ConfigData;
using LBoLEntitySideloader;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;

namespace StagePractice.JadeBoxes;

public sealed class StagePracticeAct3JadeBoxDef : JadeBoxTemplate
{
    /// <summary>
    /// The string literal is implicitly converted to an IdContainer.
    /// </summary>
    public override IdContainer GetId() => "StagePracticeAct3JadeBox";

    public override LocalizationOption LoadLocalization() => new DirectLocalization(new Dictionary<string, object>()
    {
        { "Name", "Stage Practice-Act 3-" },
        { "Description", "Start the game on Act 3. Allows you to choose additional bonuses." },
    });

    public override JadeBoxConfig MakeConfig()
    {
        JadeBoxConfig config = DefaultConfig();
        // Overwrites the default group list with a new one holding only "StagePractice".
        config.Group = new List<string>() { "StagePractice" };
        return config;
    }
}
