using UnityEngine;

namespace Host
{
    // The tutorial's scene data.
    public partial class FirstScene
    {
        /// <summary>
        /// The tutorial: starter cards, the training race, the crate, then its end; and the easy
        /// race the matchmaking screen makes for a player who asks for one (ForceEasy).
        /// </summary>
        private FTUEManager Ftue(GameObject root)
        {
            var child = new GameObject(nameof(FTUEManager));
            child.transform.SetParent(root.transform, false);
            FTUEManager ftue = child.AddComponent<FTUEManager>();
            Set(ftue, "m_defaultConfig", Asset<FTUEConfiguration>(config =>
            {
                Set(config, "m_steps", new[]
                {
                    Step("FTUE_START", EFTUELocalFlag.None, "FTUE_BACK_FROM_TRAINING_RACE"),
                    Step("FTUE_BACK_FROM_TRAINING_RACE", EFTUELocalFlag.BackFromTrainingRace, "FTUE_POST_OPEN_CRATE"),
                    Step("FTUE_POST_OPEN_CRATE", EFTUELocalFlag.CrateOpened, "FTUE_SERIES"),
                    Step("FTUE_SERIES", EFTUELocalFlag.None, "FTUE_END"),
                    Step("FTUE_END", EFTUELocalFlag.None, string.Empty),
                });
                Set(config, "m_easyRaces", new[] { RaceConfig() });
            }));
            Fill(ftue, child, 1);
            return ftue;
        }

        /// <summary>
        /// A step that a player who quits during it resumes at.
        /// </summary>
        private FTUEStepConfig Step(string id, EFTUELocalFlag flag, string next)
        {
            var step = new FTUEStepConfig();
            Set(step, "m_id", id);
            Set(step, "m_localFTUEFlag", flag);
            Set(step, "m_resumeStep", new FTUEStepConfigId { Value = id });
            Set(step, "m_nextStep", new FTUEStepConfigId { Value = next });
            Fill(step, m_assets, 1);
            return step;
        }
    }
}
