using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using QuaroLia;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngineNetStandard;

namespace Host
{
    // The race's scene data: the track and its prefab, the cars, the teams' loadouts, the series, the
    // drivers' radio messages; and the race's screens, from the series to the winnings, as their code
    // looks them up.
    public partial class FirstScene
    {
        private F1TrackData m_track;

        private F1TrackData Track()
        {
            return m_track ?? (m_track = Asset<F1TrackData>(track =>
            {
                track.name = "Track";
                track.PrefabName = "Track";
                track.TrackLayoutGUID = TrackLayoutGuid;
                track.TrackDataGUID = TrackDataGuid;
                track.NumberOfLaps = 3;
                track.GrandPrixName = "Grand Prix";
                track.CountryCode = "GB";
                track.CountryDisplayName = "Great Britain";
                track.Weather = new FixedWeather(WeatherType.Dry);
                UnityEngine.Resources.Add("Tracks/Track", TrackPrefab());
            }));
        }

        /// <summary>
        /// The track's prefab: its race manager, the client track with its camera rig, and the
        /// layout; the client track's optional pieces (renderers, effects, audio) are left out. The
        /// pit crew the client track puts at the pit box is in Resources.
        /// </summary>
        private GameObject TrackPrefab()
        {
            GameObject prefab = Child(m_assets, "Track", typeof(RaceManager));
            GameObject track = Child(prefab, nameof(ClientTrack), typeof(ClientTrack));
            Child(track, nameof(AITrack), typeof(AITrack)).GetComponent<AITrack>().layout = Layout();
            Set(track.GetComponent<ClientTrack>(), "m_cameraController", Cameras(Child(track, nameof(CameraController), typeof(CameraController))));
            UnityEngine.Resources.Add("PitStopAnimation", Prefab("PitStopAnimation", typeof(Animator), typeof(PitStopAnimationController)));
            return prefab;
        }

        /// <summary>
        /// The race's cameras, each from a prefab: the brain, the aerial and whole-track cameras,
        /// and the finish, pit stop and start shots (the start with one camera on a timeline).
        /// </summary>
        private CameraController Cameras(GameObject owner)
        {
            var cameras = owner.GetComponent<CameraController>();
            GameObject raceCamera = Prefab("RaceCamera", typeof(Camera), typeof(CinemachineBrain));
            raceCamera.tag = "MainCamera";
            Set(cameras, "m_raceCameraPrefab", raceCamera.GetComponent<CinemachineBrain>());
            Set(cameras, "m_aerialCameraPrefab", Prefab("AerialCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            Set(cameras, "m_entireTrackCameraPrefab", Prefab("EntireTrackCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            Set(cameras, "m_raceFinishCamerasPrefab", Prefab("RaceFinishCameras", typeof(TrackDistanceCameras)));
            Set(cameras, "m_pitStopCamerasPrefab", Prefab("PitStopCameras", typeof(PitStopCameraController)));
            GameObject start = Prefab("StartCameras", typeof(StartCameraController));
            var shot = Child(start, "Shot", typeof(CinemachineVirtualCamera), typeof(PlayableDirector)).GetComponent<CinemachineVirtualCamera>();
            start.GetComponent<StartCameraController>().m_establishingCameras = new[] { shot };
            start.GetComponent<StartCameraController>().m_startCameras = new[] { shot };
            Set(cameras, "m_startCamerasPrefab", start);
            return cameras;
        }

        /// <summary>
        /// The track's layout: a rounded oval, two 300 m straights joined by half circles of 80 m,
        /// 12 m wide, points about 10 m apart, the pit box halfway down the start straight.
        /// </summary>
        public static TrackLayout Layout()
        {
            var centre = new List<HVector3>();
            for (float z = 0f; z < 300f; z += 10f)
            {
                centre.Add(new HVector3(0f, 0f, z));
            }
            for (int i = 0; i < 25; i++)
            {
                double a = Math.PI * i / 25;
                centre.Add(new HVector3(80f - 80f * (float)Math.Cos(a), 0f, 300f + 80f * (float)Math.Sin(a)));
            }
            for (float z = 300f; z > 0f; z -= 10f)
            {
                centre.Add(new HVector3(160f, 0f, z));
            }
            for (int i = 0; i < 25; i++)
            {
                double a = Math.PI * i / 25;
                centre.Add(new HVector3(80f + 80f * (float)Math.Cos(a), 0f, -80f * (float)Math.Sin(a)));
            }

            var layout = new TrackLayout();
            for (int i = 0; i < centre.Count; i++)
            {
                HVector3 dir = (centre[(i + 1) % centre.Count] - centre[i]).Normalized();
                var left = new HVector3(-dir.z, 0f, dir.x);
                layout.TrackPoints.Add(new AITrackPoint
                {
                    Type = i == 15 ? AITrackPoint.EType.PitStop : AITrackPoint.EType.Normal,
                    PositionLeft = centre[i] + left * 6f,
                    PositionRight = centre[i] - left * 6f,
                    KerbWidthLeft = 1f,
                    KerbWidthRight = 1f
                });
            }
            return layout;
        }

        /// <summary>
        /// A car prefab: the car in the game's liveries, with its marker (on a canvas of its own)
        /// and effects.
        /// </summary>
        private ClientCar Car(string name)
        {
            GameObject prefab = Prefab(name, typeof(ClientCar), typeof(CarSprite), typeof(CarEffects));
            Child(prefab, nameof(Canvas), typeof(Canvas));
            Set(prefab.GetComponent<ClientCar>(), "m_playerLivery", Game.PlayerLivery);
            Set(prefab.GetComponent<ClientCar>(), "m_rivalLivery", Game.RivalLivery);
            return prefab.GetComponent<ClientCar>();
        }

        /// <summary>
        /// A team's loadout: the starter cards at level 1.
        /// </summary>
        private TeamLoadout Loadout()
        {
            return Asset<TeamLoadout>(loadout =>
            {
                CardIdentifier[] cards = loadout.Data.Cards();
                for (int i = 0; i < cards.Length; i++)
                {
                    cards[i].Guid = s_starterCards[i];
                    cards[i].Level = 1;
                }
            });
        }

        /// <summary>
        /// An easy race: the track, the player's and the rival's teams and ten more, the rival and
        /// the others at half the player's stats.
        /// </summary>
        private LocalRaceConfig RaceConfig()
        {
            return Asset<LocalRaceConfig>(config =>
            {
                config.Tracks = new[] { Track() };
                config.HasRival = true;
                config.m_rivalDriverStatsModifier = 0.5f;
                config.m_rivalComponentsStatsModifier = 0.5f;
                config.m_aiDriverStatsModifier = 0.5f;
                config.m_aiComponentsStatsModifier = 0.5f;
                config.m_loadouts = Enumerable.Range(0, 12).Select(i => Loadout()).ToArray();
            });
        }

        partial void LoadRace(GameObject root)
        {
            // The UI's camera, which the driver tags are placed with and the debug panel turns off.
            Child(ScreenManager.gameObject, "ScreenSpaceCamera", typeof(Camera), typeof(UICameraController));

            // What the drivers say on the radio, and what a tap on their message's button does.
            root.GetComponentInChildren<Commentary>(true).Feedback = new List<DriverFeedback>
            {
                Feedback(EFeedbackId.DriverFuelCriticallyLow, EFeedbackActionId.TrackLimitsFeedback, EFeedbackReappearanceType.MustAccept, LocalisationKeys.RACE_FEEDBACK_OUT_OF_FUEL, LocalisationKeys.GENERAL_BUTTON_CANCEL, LocalisationKeys.GENERAL_BUTTON_OK),
                Feedback(EFeedbackId.DriverFuelTooLittle, EFeedbackActionId.Feedback_SlowDown, EFeedbackReappearanceType.CanAppear, LocalisationKeys.RACE_FEEDBACK_LOWFUEL, LocalisationKeys.RACE_FEEDBACK_LOWFUEL_CANCEL, LocalisationKeys.RACE_FEEDBACK_LOWFUEL_CONFIRM),
                Feedback(EFeedbackId.DriverFuelTooMuch, EFeedbackActionId.Feedback_SpeedUp, EFeedbackReappearanceType.CanAppear, LocalisationKeys.RACE_FEEDBACK_EXTRA_FUEL, LocalisationKeys.RACE_FEEDBACK_EXTRA_FUEL_CANCEL, LocalisationKeys.RACE_FEEDBACK_EXTRA_FUEL_CONFIRM),
                Feedback(EFeedbackId.DriverNeedsWetTyres, EFeedbackActionId.Feedback_Pit_InvalidTyre, EFeedbackReappearanceType.MustReject, LocalisationKeys.RACE_FEEDBACK_RAIN, LocalisationKeys.GENERAL_BUTTON_CANCEL, LocalisationKeys.RACE_PIT_STOP_BUTTON),
                Feedback(EFeedbackId.DriverTyresTooMuchWear, EFeedbackActionId.Feedback_OpenPitMenu, EFeedbackReappearanceType.MustReject, LocalisationKeys.RACE_FEEDBACK_TIRES_LOW, LocalisationKeys.RACE_FEEDBACK_TIRES_LOW_CANCEL, LocalisationKeys.RACE_PIT_STOP_BUTTON),
                Feedback(EFeedbackId.EngineBreakdownRace, EFeedbackActionId.Feedback_OpenPitMenu, EFeedbackReappearanceType.CanAppear, LocalisationKeys.RACE_FEEDBACK_COMPONENT_BROKEN, LocalisationKeys.GENERAL_BUTTON_CANCEL, LocalisationKeys.RACE_PIT_STOP_BUTTON),
                Feedback(EFeedbackId.PitStopSafetyCar, EFeedbackActionId.Feedback_OpenPitMenu, EFeedbackReappearanceType.CanAppear, LocalisationKeys.RACE_FEEDBACK_SAFETY_CAR, LocalisationKeys.GENERAL_BUTTON_CANCEL, LocalisationKeys.RACE_PIT_STOP_BUTTON),
            };

            // The live commentary: a line per moment the race calls out; the race's own moments
            // (the start, the laps, the safety car) play over a car's line.
            root.GetComponentInChildren<Commentary>(true).Comments = new List<CommentaryComment>
            {
                Comment(ECommentId.LightsOut, LocalisationKeys.RACE_COMMENTARY_NEW_RACE_LEADER_TITLE, LocalisationKeys.RACE_COMMENTARY_NEW_RACE_LEADER_TEXT, CommentaryWidgetStyle.Neutral, true, false, 192),
                Comment(ECommentId.LapCommentary, LocalisationKeys.RACE_COMMENTARY_NEW_LAP_TITLE, LocalisationKeys.RACE_COMMENTARY_NEW_LAP_TEXT, CommentaryWidgetStyle.Neutral, false, false, 192),
                Comment(ECommentId.FinalLap, LocalisationKeys.RACE_COMMENTARY_FINAL_LAP_TITLE, LocalisationKeys.RACE_COMMENTARY_FINAL_LAP_TEXT, CommentaryWidgetStyle.FinalLap, false, true, 192),
                Comment(ECommentId.SafetyCarIn, LocalisationKeys.SAFETY_CAR_NAME, LocalisationKeys.RACE_COMMENTARY_SAFETY_CAR_IN_TEXT, CommentaryWidgetStyle.SafetyIn, true, true, 192),
                Comment(ECommentId.FastSector, LocalisationKeys.RACE_COMMENTARY_SECTOR_PB_TITLE, LocalisationKeys.RACE_COMMENTARY_SECTOR_PB_TEXT, CommentaryWidgetStyle.PBSector, false, true, 128),
                Comment(ECommentId.YourBestLapTime, LocalisationKeys.RACE_COMMENTARY_NEW_BEST_LAP_TITLE, LocalisationKeys.RACE_COMMENTARY_NEW_BEST_LAP_TEXT, CommentaryWidgetStyle.Positive, false, true, 128),
                Comment(ECommentId.GreatOvertake, LocalisationKeys.RACE_COMMENTARY_OVERTAKING_TITLE, LocalisationKeys.RACE_COMMENTARY_OVERTAKING_TEXT, CommentaryWidgetStyle.Positive, true, true, 128),
                Comment(ECommentId.Crash, LocalisationKeys.RACE_COMMENTARY_CAR_CRASH_TITLE, LocalisationKeys.RACE_COMMENTARY_CAR_CRASH_TEXT, CommentaryWidgetStyle.Negative, true, true, 128),
                Comment(ECommentId.CarOutOfFuelPlayerCar, LocalisationKeys.RACE_COMMENTARY_CAR_CRASH_TITLE, LocalisationKeys.RACE_COMMENTARY_CAR_CRASH_TEXT, CommentaryWidgetStyle.Negative, false, true, 128),
                Comment(ECommentId.PitStopPlayer, LocalisationKeys.RACE_COMMENTARY_FALLING_BEHIND_TITLE, LocalisationKeys.RACE_COMMENTARY_FALLING_BEHIND_TEXT, CommentaryWidgetStyle.Neutral, true, false, 128),
                Comment(ECommentId.PitStopTyresPlayer, LocalisationKeys.RACE_COMMENTARY_FALLING_BEHIND_TITLE, LocalisationKeys.RACE_COMMENTARY_FALLING_BEHIND_TEXT, CommentaryWidgetStyle.Neutral, true, false, 128),
            };

            // Each boost effect's strength by tier: a hundredth a tier, as the race server applies it.
            var cards = (CardManager)Blank(typeof(CardManager), "m_cardManager", root, 0);
            foreach (string effect in new[] { "m_overtake", "m_block", "m_grip", "m_speed", "m_corners", "m_wetness", "m_tyreUse", "m_fuelUse" })
            {
                var tiers = new CardManager.BoostTierEffects();
                for (int tier = 1; tier <= 5; tier++)
                {
                    Set(tiers, "m_tier" + tier, tier);
                }
                Set(cards, effect, tiers);
            }
            Set(Game, "m_cardManager", cards);
        }

        /// <summary>
        /// A commentator's line: its title and text, its banner's style, the laps it may play on,
        /// and its priority over the line on screen.
        /// </summary>
        private static CommentaryComment Comment(ECommentId id, LocalisationKeys title, LocalisationKeys text, CommentaryWidgetStyle style, bool firstLap, bool finalLap, byte priority)
        {
            return new CommentaryComment
            {
                CommentId = id,
                Title = new LocalisationKeysClass(title),
                Style = style,
                CanAppearOnFirstLap = firstLap,
                CanAppearOnFinalLap = finalLap,
                Priority = priority,
                Messages = new List<LocalisationKeysClass> { new LocalisationKeysClass(text) }
            };
        }

        /// <summary>
        /// A weather's icon: a sprite for each kind of weather.
        /// </summary>
        private static UIWeatherIndicator WeatherIndicator(UIWeatherIndicator indicator)
        {
            Set(indicator, "m_sprites", Sprites("Weather", Enum.GetValues(typeof(WeatherType)).Cast<int>().Max() + 1));
            return indicator;
        }

        /// <summary>
        /// A radio message, shown for 5 s after the first lap and before the last.
        /// </summary>
        private static DriverFeedback Feedback(EFeedbackId id, EFeedbackActionId action, EFeedbackReappearanceType reappearance, LocalisationKeys message, LocalisationKeys cancel, LocalisationKeys confirm)
        {
            return new DriverFeedback
            {
                FeedbackId = id,
                FeedbackAction = action,
                Reappearance = reappearance,
                Message = new LocalisationKeysClass(message),
                CancelButtonText = new LocalisationKeysClass(cancel),
                ConfirmButtonText = new LocalisationKeysClass(confirm),
                Duration = 5f
            };
        }

        // The race's overlays lie over the screen under them: the back key goes to that screen.
        private static readonly string[] s_raceOverlays =
        {
            nameof(OverlayNames.TrackLoadingHeaderOverlay), nameof(OverlayNames.TrackOverviewOverlay), nameof(OverlayNames.CountdownOverlay),
            nameof(OverlayNames.RaceHUDCommentaryOverlay), nameof(OverlayNames.RaceHUDSafetyCarOverlay), nameof(OverlayNames.RaceHUDWeatherOverlay),
            nameof(OverlayNames.RaceHUDPlayerBarOverlay), nameof(OverlayNames.RaceHUDDriverIndicatorsOverlay)
        };

        partial void DressRace(string name, GameObject prefab)
        {
            if (s_raceOverlays.Contains(name))
            {
                Set(prefab.GetComponent<ZalnoviaScreenBase>(), "m_ignoreRaycastBack", true);
            }
            if (s_raceOverlays.Contains(name) || name == nameof(ScreenNames.RaceScreen))
            {
                // The race's HUD leaves the track under it to the touches of the race's camera.
                prefab.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
            }
            switch (name)
            {
                case nameof(ScreenNames.SeriesScreen):
                    // The scroll rect's item: a series card, cloned once per series.
                    F1ScrollRect series = Get<F1ScrollRect>(prefab, "m_seriesScrollRect");
                    Set(series, "m_contentItem", Item<SeriesItem>(series.gameObject));
                    PageDots(series);
                    break;
                case nameof(ScreenNames.MatchmakingScreen):
                    // The screen's own animation: waiting, then the match found.
                    Animated(prefab);
                    break;
                case nameof(ScreenNames.TrackLoadingScreen):
                    // The world map's marker of the track's country, named by its code.
                    Child(Get<Transform>(prefab, "m_countriesParent").gameObject, "GB Marker", typeof(Animator));
                    // The loading header stays over the loading and qualifying screens; the qualifying screen closes it as it leaves.
                    AddOverlays(prefab.GetComponent<ZalnoviaScreenBase>(), OverlayNames.TrackLoadingHeaderOverlay);
                    break;
                case nameof(ScreenNames.QualifyingScreen):
                    AddOverlays(prefab.GetComponent<ZalnoviaScreenBase>(), OverlayNames.TrackLoadingHeaderOverlay);
                    QualifyingAnimation(Get<QualifyingCameraManager>(prefab, "m_cameraManager"));
                    Indicator(Get<UIDriverIndicator>(prefab, "m_indicatorDriver0"));
                    Indicator(Get<UIDriverIndicator>(prefab, "m_indicatorDriver1"));
                    break;
                case nameof(OverlayNames.CountdownOverlay):
                    // The start lights, in pairs.
                    Set(prefab.GetComponent<UICountdownScreen>(), "lights", Enumerable.Range(0, 10).Select(i => Child(prefab, "Light" + i, typeof(RectTransform), typeof(ZalnoviaImage)).GetComponent<ZalnoviaImage>()).ToArray());
                    break;
                case nameof(ScreenNames.RaceScreen):
                    RaceScreen(prefab);
                    break;
                case nameof(ScreenNames.RaceWinningsScreen):
                    CrateIcon(Get<UICrateIcon>(prefab, "m_crateIcon"));
                    break;
                case nameof(OverlayNames.RaceHUDCommentaryOverlay):
                    // The commentary's banner, tinted by the line's style.
                    var banner = Get<UICommentary>(prefab, "m_uiCommentary");
                    Set(banner, "m_neutralColor", Color.grey);
                    Set(banner, "m_positiveColor", Color.green);
                    Set(banner, "m_negativeColor", Color.red);
                    Set(banner, "m_pbSectorColor", Color.magenta);
                    Set(banner, "m_safetyInColor", new Color(1f, 0.9f, 0f));
                    Set(banner, "m_safetyOutColor", new Color(0f, 0.8f, 0.8f));
                    Set(banner, "m_finalLapColor", Color.white);
                    break;
                case nameof(OverlayNames.RaceHUDWeatherOverlay):
                    // The current weather and the forecast, as many as the race reports.
                    Set(prefab.GetComponent<UIRaceHUDWeatherOverlay>(), "m_forecastIcons", Enumerable.Range(0, 3)
                        .Select(i => WeatherIndicator((UIWeatherIndicator)Blank(typeof(UIWeatherIndicator), "Weather" + i, prefab, 2))).ToArray());
                    break;
                case nameof(OverlayNames.TrackLoadingHeaderOverlay):
                    // A weather and its temperature per weather of the race.
                    Type weather = typeof(UITrackLoadingHeaderOverlay).GetNestedType("UIWeather", BindingFlags.NonPublic);
                    Array weathers = Array.CreateInstance(weather, 3);
                    for (int i = 0; i < weathers.Length; i++)
                    {
                        object entry = Activator.CreateInstance(weather);
                        Fill(entry, Child(prefab, "Weather" + i, typeof(RectTransform)), 2);
                        WeatherIndicator((UIWeatherIndicator)weather.GetField("m_weatherIndicator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(entry));
                        weathers.SetValue(entry, i);
                    }
                    Set(prefab.GetComponent<UITrackLoadingHeaderOverlay>(), "m_weatherRace", weathers);
                    break;
                case nameof(OverlayNames.RaceHUDDriverIndicatorsOverlay):
                    foreach (UIDriverIndicator indicator in prefab.GetComponentsInChildren<UIDriverIndicator>(true))
                    {
                        Indicator(indicator);
                    }
                    break;
            }
        }

        /// <summary>
        /// The race screen: the back key does not leave the race (the screen offers to forfeit it);
        /// each driver's widgets, the second driver's on car 1.
        /// </summary>
        private void RaceScreen(GameObject prefab)
        {
            Set(prefab.GetComponent<ZalnoviaScreenBase>(), "m_backAction", new BackActionTypeClass(BackActionType.None));
            for (int driver = 0; driver < 2; driver++)
            {
                string prefix = "m_driver" + (driver + 1);
                var pit = Get<UIPitControls>(prefab, prefix + "PitControls");
                Animated(pit.gameObject);
                Set(pit, "m_driverIndex", driver);
                var style = Get<UIDrivingStyleControls>(prefab, prefix + "EngineMode");
                style.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
                Animated(style.gameObject);
                Set(style, "m_driverIndex", driver);
                var boost = Get<UIRaceBoost>(prefab, prefix + "Boost");
                Animated(boost.gameObject);
                Set(boost, "m_driverIndex", driver);
                Set(boost, "m_boostEffects", Enumerable.Range(0, 3).Select(i => BoostEffect(boost.gameObject, i)).ToArray());
                var feedback = Get<UIDriverFeedback>(prefab, prefix + "Feedback");
                feedback.DriverIndex = driver;
                foreach (string button in new[] { "m_cancelButton", "m_actionButton" })
                {
                    // The button's label, which the message's answers are written on.
                    var owner = (Component)typeof(UIDriverFeedback).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(feedback);
                    Child(owner.gameObject, "Label", typeof(RectTransform), typeof(ZalnoviaText));
                }
            }
        }

        /// <summary>
        /// The qualifying cameras' animator, on their object: its clip, entered on Start, takes the
        /// cars round the track (QualifyingCarsProgress) in 6 s. It runs on past a lap, as each
        /// car ends its flying lap 2 m a rank behind the line.
        /// </summary>
        private static void QualifyingAnimation(QualifyingCameraManager cameras)
        {
            var clip = new AnimationClip { name = "QualifyingLap" };
            clip.SetCurve(string.Empty, typeof(QualifyingCameraManager), nameof(QualifyingCameraManager.QualifyingCarsProgress), AnimationCurve.Linear(0f, 0f, 6f, 1.1f));
            var controller = new RuntimeAnimatorController { name = "Qualifying" };
            controller.StandInAddTransition("Start", clip);
            var animator = cameras.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            Set(cameras, "m_mainAnimator", animator);
        }

        /// <summary>
        /// An element its animator drives.
        /// </summary>
        private static void Animated(GameObject element)
        {
            element.AddComponent<Animator>();
            element.AddComponent<ZalnoviaAnimatedUI>();
        }

        /// <summary>
        /// One of a boost's effects, shown as it comes in and goes.
        /// </summary>
        private UIBoostEffect BoostEffect(GameObject owner, int index)
        {
            GameObject effect = Child(owner, "Effect" + index, typeof(RectTransform), typeof(UIBoostEffect));
            Fill(effect.GetComponent<UIBoostEffect>(), effect, 3);
            Animated(effect);
            return effect.GetComponent<UIBoostEffect>();
        }

        /// <summary>
        /// A driver's tag: the line that joins it to its car.
        /// </summary>
        private static void Indicator(UIDriverIndicator indicator)
        {
            indicator.gameObject.AddComponent<UnityEngine.UI.Extensions.UILineRenderer>().Points = new Vector2[2];
        }

        /// <summary>
        /// A scroll rect's item: the template the rect clones, outside its layout group, its
        /// references filled.
        /// </summary>
        private GameObject Item<T>(GameObject scrollRect) where T : MonoBehaviour
        {
            GameObject item = Child(scrollRect, typeof(T).Name, typeof(RectTransform), typeof(T));
            Fill(item.GetComponent<T>(), item, 2);
            return item;
        }

        /// <summary>
        /// A scroll rect's page dots: the template of a dot.
        /// </summary>
        private void PageDots(F1ScrollRect scrollRect)
        {
            var dots = (F1ScrollRectPageIndicatorGroup)typeof(F1ScrollRect).GetField("m_pageIndicator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scrollRect);
            GameObject dot = Child(dots.gameObject, "PageDot", typeof(RectTransform), typeof(F1ScrollRectPageIndicator));
            Fill(dot.GetComponent<F1ScrollRectPageIndicator>(), dot, 3);
            Set(dots, "m_pageIndicatorTemplate", dot);
        }

        /// <summary>
        /// A serialized reference of a prefab's screen.
        /// </summary>
        private static T Get<T>(GameObject prefab, string field) where T : class
        {
            object screen = prefab.GetComponent<ZalnoviaScreenBase>();
            for (Type type = screen.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return (T)info.GetValue(screen);
                }
            }
            throw new MissingFieldException(screen.GetType().Name, field);
        }

        private SeriesList SeriesList()
        {
            return Asset<SeriesList>(list =>
            {
                var series = new Series { m_seriesTitle = "Series", m_seriesDifficulty = nameof(LocalisationKeys.RACE_WEEKEND_DIFFICULTY_1), m_showInList = true, m_trackDatas = new[] { Track() } };
                // The values of the server's series (stubs/GameServer/content.json), which the export writes.
                Set(series, "m_wager", 50);
                Set(series, "m_trophiesGainedOnWin", 3);
                Set(series, "m_trophiesLostOnLoss", 1);
                Set(series, "m_maxFlags", 30);
                Set(series, "m_flagRequirement", 0);
                foreach (FieldInfo team in typeof(Series).GetFields().Where(field => field.FieldType == typeof(TeamLoadout)))
                {
                    team.SetValue(series, Loadout());
                }
                // The series card's tints and its tracks' country names.
                series.m_colour = new Color(0.9f, 0.1f, 0.1f);
                series.m_secondaryColour = new Color(0.15f, 0.15f, 0.2f);
                Set(list, "m_series", new[] { series });
                // The player's loadout where no series is selected (the race weekend).
                Set(list, "DefaultLoadout", Loadout());
            });
        }
    }
}
