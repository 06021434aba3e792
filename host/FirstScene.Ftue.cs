using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The tutorial's scene data.
    public partial class FirstScene
    {
        /// <summary>
        /// The tutorial, and the easy race the matchmaking screen makes for a player who asks for
        /// one (ForceEasy).
        /// </summary>
        private FTUEManager Ftue(GameObject root)
        {
            var child = new GameObject(nameof(FTUEManager));
            child.transform.SetParent(root.transform, false);
            FTUEManager ftue = child.AddComponent<FTUEManager>();
            Set(ftue, "m_defaultConfig", Asset<FTUEConfiguration>(config =>
            {
                Set(config, "m_steps", Steps());
                Set(config, "m_trainingRace", TrainingRace());
                // The race slows to a stop for a step, and speeds back up after it.
                Set(config, "m_slowDownRaceCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
                Set(config, "m_speedUpRaceCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                Set(config, "m_easyRaces", new[] { RaceConfig() });
            }));
            Set(ftue, "m_UIPrefab", FtueUI());
            // Among the track's cameras: the shot of the player's two cars the training race
            // starts on, and the touch control of the race camera orbiting the car, whose turn and
            // zoom the camera steps measure.
            Track();
            var cameras = UnityEngine.Resources.Load<GameObject>("Tracks/Track").GetComponentInChildren<CameraController>(true);
            Set(cameras, "m_startingFTUEFocusShotPrefab", Prefab("FTUEFocusShot", typeof(FTUECarFocusShot)).GetComponent<FTUECarFocusShot>());
            GameObject aerial = ((Component)typeof(CameraController).GetField("m_aerialCameraPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cameras)).gameObject;
            aerial.AddComponent<Cinemachine.CinemachineOrbitalTransposer>();
            aerial.AddComponent<CameraTouch>();
            Set(ftue, "m_ftueTeamLoadout", Loadout());
            Fill(ftue, child, 1);
            return ftue;
        }

        partial void DressFtue(string name, GameObject prefab)
        {
            if (name == nameof(OverlayNames.FTUEIntroOverlay))
            {
                // What a sign-in on the intro that finds no account says.
                Set(prefab.GetComponent<UIFTUEIntroOverlay>(), "m_noAccountPopup", Popup(LocalisationKeys.FACEBOOK_LOGIN_TITLE, LocalisationKeys.FACEBOOK_LOGIN_FTUE_ERROR));
            }
        }

        /// <summary>
        /// The training race: an easy race of six teams (the other teams are numbered after the
        /// player's, below the safety car's) whose soft tyres are worn half way within the first
        /// of its laps, so that its pit stop comes in the race.
        /// </summary>
        private LocalRaceConfig TrainingRace()
        {
            LocalRaceConfig race = RaceConfig();
            race.m_loadouts = race.m_loadouts.Take(6).ToArray();
            race.CustomRules.Data.TyreRangeMeters = new[] { 0f, 2000f, 4000f, 2500f, 3000f };
            return race;
        }

        /// <summary>
        /// The tutorial's UI, on a canvas of its own: the dialog, whose text is animated, the input
        /// blocker, the gestures.
        /// </summary>
        private FTUEUI FtueUI()
        {
            GameObject prefab = Prefab(nameof(FTUEUI), typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(FTUEUI));
            var ui = prefab.GetComponent<FTUEUI>();
            Set(ui, "m_canvas", prefab.GetComponent<Canvas>());
            Set(ui, "m_canvasRaycaster", prefab.GetComponent<GraphicRaycaster>());
            var text = (UIAnimatedText)typeof(UIFTUEDialog).GetField("m_animatedText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.FTUEDialog);
            text.gameObject.AddComponent<ZalnoviaText>();
            return ui;
        }

        /// <summary>
        /// The tutorial's steps in order, each with the flag it raises: the terms, the livery, the
        /// training race (start, camera, drivers, speed, tyres, pit stop), back home the tutorial
        /// crate, the starter cards and the new drivers, the notifications, the outro, then the
        /// first real race up to its qualifying.
        /// </summary>
        private FTUEStepConfig[] Steps()
        {
            const string start = "FTUE_START", race = "FTUE Liveries Confirmed", home = "FTUE_BACK_FROM_TRAINING_RACE";
            const string cards = "FTUE_POST_OPEN_CRATE", series = "FTUE_SERIES";
            FTUEStepConfig[] steps =
            {
                Step(start, start, open: ScreenNames.FTUEIntroScreenFacebook, overlay: OverlayNames.FTUEIntroOverlay, unblock: MultiplayerEventCode.FTUEStart),
                Step("Intro", start, on: ScreenNames.FTUEIntroScreenFacebook, texts: new[] { LocalisationKeys.FTUE_V2_INTRO_2, LocalisationKeys.FTUE_V2_INTRO_3 }),
                Step("FTUE Liveries", start, open: ScreenNames.CarCustomisationScreen, texts: new[] { LocalisationKeys.FTUE_LIVERIES_CONFIRM }),
                Step(race, race, open: ScreenNames.TrackLoadingScreen),
                Step("Race Setup", race, EFTUELocalFlag.RaceSetup, on: ScreenNames.RaceScreen, overlay: OverlayNames.FTUEStartOfRaceOverlay,
                    unblock: MultiplayerEventCode.FTUEStartRace, texts: new[] { LocalisationKeys.FTUE_START_RACE }),
                Step("Race Start", race, EFTUELocalFlag.RaceStarted),
                Step("Race Camera Toggle", race, EFTUELocalFlag.AllowCameraToggle, delay: 6f, pause: true,
                    unblock: MultiplayerEventCode.PlayerToggledCamera, texts: new[] { LocalisationKeys.FTUE_V2_HUD_CAMERA_TOGGLE }),
                Step("Race Camera Rotate", race, EFTUELocalFlag.AllowCameraRotate, pause: true,
                    unblock: MultiplayerEventCode.PlayerRotatedCamera, texts: new[] { LocalisationKeys.FTUE_V2_HUD_CAMERA_ROTATE }),
                Step("Race Camera Zoom", race, EFTUELocalFlag.AllowCameraZoom, pause: true,
                    unblock: MultiplayerEventCode.PlayerZoomedCamera, texts: new[] { LocalisationKeys.FTUE_V2_HUD_CAMERA_ZOOM }),
                Step("Race Drivers", race, EFTUELocalFlag.AllowChangingDrivers, pause: true, widget: UIRaceScreen.EWidgetType.DriversWidgets,
                    unblock: MultiplayerEventCode.SwitchDriver, texts: new[] { LocalisationKeys.FTUE_V2_HUD_DRIVERS_1 }),
                Step("Race Drivers Info", race, pause: true, texts: new[] { LocalisationKeys.FTUE_V2_HUD_DRIVERS_3 }),
                Step("Race Speed", race, EFTUELocalFlag.AllowChangingDriverSpeed, pause: true, widget: UIRaceScreen.EWidgetType.SpeedControls,
                    unblock: MultiplayerEventCode.ChangeDrivingStyle, texts: new[] { LocalisationKeys.FTUE_V2_HUD_SPEED_1, LocalisationKeys.FTUE_V2_HUD_SPEED_2 }),
                Step("Race Speed Info", race, pause: true, texts: new[] { LocalisationKeys.FTUE_V2_HUD_SPEED_3, LocalisationKeys.FTUE_V2_HUD_SPEED_4 }),
                Step("Race Tyre Wear", race, EFTUELocalFlag.WaitForTyreWear, texts: new[] { LocalisationKeys.FTUE_V2_RACE_TYRE_WEAR, LocalisationKeys.FTUE_V2_RACE_TYRES_INFO }),
                Step("Race Pit Stop", race, EFTUELocalFlag.AllowPitStops, pause: true, widget: UIRaceScreen.EWidgetType.PitControls,
                    unblock: MultiplayerEventCode.ConfirmPitStopTyre, texts: new[] { LocalisationKeys.FTUE_V2_RACE_TYRES_SELECT }),
                Step("Race Pit Stop Info", race, EFTUELocalFlag.AllowCancelingPitStops, pause: true, texts: new[] { LocalisationKeys.FTUE_V2_RACE_PIT_STOP }),
                Step(home, home, EFTUELocalFlag.BackFromTrainingRace, on: ScreenNames.HomeScreen, serverFlag: FTUEManager.kTrainingRaceRewardedFlag,
                    texts: new[] { LocalisationKeys.CRATE_FTUE }),
                Step("FrontEnd Select Crate", home, on: ScreenNames.HomeScreen, unblock: MultiplayerEventCode.SelectCrateSlot),
                Step("FrontEnd Unlock Crate", home, onPopup: PopupNames.CrateInfoPopup, unblock: MultiplayerEventCode.BeginUnlockingCrate),
                Step("FrontEnd Wait For Crate", home, EFTUELocalFlag.WaitForCrateToUnlock, on: ScreenNames.HomeScreen, unblock: MultiplayerEventCode.SelectCrateSlot),
                Step("FrontEnd Open Crate", home, onPopup: PopupNames.OpenCratePopup, unblock: MultiplayerEventCode.CrateRewardsAnimationFinished),
                Step(cards, cards, EFTUELocalFlag.CrateOpened, on: ScreenNames.HomeScreen, serverFlag: FTUEManager.kStarterCardsRewardedFlag,
                    texts: new[] { LocalisationKeys.FTUE_V2_FE_NEW_DRIVERS }),
                Step("FrontEnd Open Cards Screen", cards, on: ScreenNames.HomeScreen, action: true, texts: new[] { LocalisationKeys.FTUE_ASSIGN_DRIVERS_OPEN_SCREEN }),
                Step("FrontEnd New Drivers", cards, EFTUELocalFlag.FocusOnNewDrivers, on: ScreenNames.CardsScreen, unblock: MultiplayerEventCode.FTUENext),
                Step("FrontEnd Assign Driver", cards, EFTUELocalFlag.FocusOnNewDrivers, on: ScreenNames.CardsScreen, unblock: MultiplayerEventCode.FTUENext),
                Step("FrontEnd Driver Assigned", cards, EFTUELocalFlag.FocusOnNewDrivers, on: ScreenNames.CardsScreen, unblock: MultiplayerEventCode.FTUENext),
                Step("FrontEnd Notifications", cards, EFTUELocalFlag.FreeCrateNotifications, overlay: OverlayNames.FTUENotificationsOverlay,
                    unblock: MultiplayerEventCode.FTUENext, texts: new[] { LocalisationKeys.FTUE_V2_FE_NOTIFICATIONS }),
                Step("FTUE Outro", cards, open: ScreenNames.FTUEOutroScreen, texts: new[] { LocalisationKeys.FTUE_LAST_HANDHOLD }),
                Step(series, series, EFTUELocalFlag.AllowBackAction, open: ScreenNames.HomeScreen, action: true, texts: new[] { LocalisationKeys.FTUE_V2_FE_SERIES_2 }),
                Step("FrontEnd Duels", series, EFTUELocalFlag.FocusOnSeries2, on: ScreenNames.GameModeScreen, action: true, texts: new[] { LocalisationKeys.FTUE_V2_FE_DUELS }),
                Step("FrontEnd Matchmaking", series, EFTUELocalFlag.Matchmaking, on: ScreenNames.MatchmakingScreen),
                Step("FrontEnd Qualifying", series, EFTUELocalFlag.WorldMapAnimationComplete, on: ScreenNames.TrackLoadingScreen,
                    texts: new[] { LocalisationKeys.FTUE_V2_FE_QUALIFYING }),
                Step("FTUE_END", "FTUE_END"),
            };
            for (int i = 0; i < steps.Length; i++)
            {
                Set(steps[i], "m_nextStep", new FTUEStepConfigId { Value = i + 1 < steps.Length ? steps[i + 1].Id : string.Empty });
            }
            return steps;
        }

        /// <summary>
        /// A step: the step a player who quits during it resumes at, the flag it raises, what it
        /// opens, the screen or popup it waits for, the event that ends it (the player's action),
        /// the texts the tutorial's dialog shows (tapped through unless the player has an action
        /// to do), and the server flag it completes.
        /// </summary>
        private FTUEStepConfig Step(string id, string resume, EFTUELocalFlag flag = EFTUELocalFlag.None,
            ScreenNames open = ScreenNames.None, OverlayNames overlay = OverlayNames.None, ScreenNames on = ScreenNames.None,
            PopupNames onPopup = PopupNames.None, MultiplayerEventCode unblock = MultiplayerEventCode.None, bool action = false,
            bool pause = false, float delay = 0f, UIRaceScreen.EWidgetType widget = UIRaceScreen.EWidgetType.NONE,
            string serverFlag = null, LocalisationKeys[] texts = null)
        {
            var step = new FTUEStepConfig();
            Set(step, "m_id", id);
            Set(step, "m_resumeStep", new FTUEStepConfigId { Value = resume });
            Set(step, "m_localFTUEFlag", flag);
            Set(step, "m_openScreen", new ScreenNamesClass(open));
            Set(step, "m_openOverlay", new OverlayNamesClass(overlay));
            Set(step, "m_shownOnScreen", new ScreenNamesClass(on));
            Set(step, "m_shownOnPopup", new PopupNamesClass { Value = onPopup });
            Set(step, "m_unblockEvent", unblock);
            Set(step, "m_userHasActionToPerform", action || unblock != MultiplayerEventCode.None);
            Set(step, "m_pauseRace", pause);
            Set(step, "m_delay", delay);
            Set(step, "m_hudWidgetToShow", widget);
            Set(step, "m_setServerFlag", serverFlag != null);
            Set(step, "m_serverFlagName", serverFlag ?? string.Empty);
            Set(step, "m_serverFlagState", EFTUEFlagState.Completed);
            Set(step, "m_texts", (texts ?? new LocalisationKeys[0]).Select(text => new LocalisationKeysClass(text)).ToArray());
            Fill(step, m_assets, 1);
            return step;
        }
    }
}
