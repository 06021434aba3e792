/*
 * Builds the pieces that every screen of the host scene shares. SharedAssets makes the two profile
 * assets and registers one button prefab for each UIButtonSpawner.EButtonType. DressShared takes a
 * prefab and its name, then adds bars to screens or wires the top bar, the bottom bar and the
 * settings sliders. LoadShared fills Game with the palette, the showroom, the debug section and
 * the error popups, then gives the notification manager its definitions. Fields are named by
 * strings throughout, so renaming a field on a component breaks the wiring without a compile
 * error.
 */
using System;
using System.Linq;
using QuaroLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Host
{
    // What every screen shares: the buttons the spawners load, the palette, the player's and the
    // rival's profiles, the bars each screen shows, the top bar's settings button and the settings
    // popup's volume sliders, the showroom, the error popups' settings and the local notifications.
    public partial class FirstScene
    {
        // The bars of the main screens; the bottom bar moves between Home, Cards and Store, the
        // player bar minifies on the game mode screen, the matchmaking screen shows its top and
        // player bars again when it gives up, the customisation screen keeps only its top bar.
        private static readonly OverlayNames[] s_mainBars = { OverlayNames.TopBar, OverlayNames.PlayerBar, OverlayNames.BottomBar };
        /// <summary>
        /// Both bar arrays are only read. AddOverlays builds a new array of new wrappers from them,
        /// so no screen ever holds or changes these instances.
        /// </summary>
        private static readonly OverlayNames[] s_menuBars = { OverlayNames.TopBar, OverlayNames.PlayerBar };

        private PlayerProfile m_playerProfile;
        private PlayerProfile m_rivalProfile;

        /// <summary>
        /// The assets the screens' prefabs point at, made before them.
        /// </summary>
        private void SharedAssets()
        {
            // The player's profile differs from the rival's only in m_isPlayer, which the setup
            // callback sets; the rival's empty callback leaves every field at its default.
            m_playerProfile = Asset<PlayerProfile>(profile => Set(profile, "m_isPlayer", true));
            m_rivalProfile = Asset<PlayerProfile>(profile => { });
            // Enum.GetValues yields every defined value, so adding a button type registers a
            // prefab under "Buttons/Button - " plus the type's name with no other change here.
            foreach (UIButtonSpawner.EButtonType type in Enum.GetValues(typeof(UIButtonSpawner.EButtonType)))
            {
                UnityEngine.Resources.Add("Buttons/Button - " + type, ButtonPrefab("Button - " + type));
            }
        }

        /// <summary>
        /// A spawned button: the game's button on an image, its label a child.
        /// </summary>
        private GameObject ButtonPrefab(string name)
        {
            GameObject prefab = Prefab(name, typeof(RectTransform), typeof(Image), typeof(ZalnoviaButton));
            Child(prefab, "Label", typeof(RectTransform), typeof(ZalnoviaTextPro));
            return prefab;
        }

        partial void DressShared(string name, GameObject prefab)
        {
            // Stays null for the prefabs that are wired rather than given bars, so only the screen
            // cases reach AddOverlays.
            OverlayNames[] bars = null;
            // The cases compare against nameof, which gives the member names as strings, so a
            // prefab matches when its name equals a member of ScreenNames, OverlayNames or
            // PopupNames. Any other name falls through with no change.
            switch (name)
            {
                case nameof(ScreenNames.HomeScreen):
                case nameof(ScreenNames.CardsScreen):
                case nameof(ScreenNames.StoreScreen):
                    bars = s_mainBars;
                    break;
                case nameof(ScreenNames.GameModeScreen):
                case nameof(ScreenNames.SeriesScreen):
                case nameof(ScreenNames.MatchmakingScreen):
                case nameof(ScreenNames.LeaderboardScreen):
                    bars = s_menuBars;
                    break;
                case nameof(ScreenNames.CarCustomisationScreen):
                    bars = new[] { OverlayNames.TopBar };
                    break;
                case nameof(OverlayNames.TopBar):
                    // The settings button, on the bar of the main screens.
                    var settingsButton = Child(prefab, "SettingsButton", typeof(RectTransform), typeof(Image), typeof(ZalnoviaButton));
                    // The button gets m_targetPopup, set to SettingsPopup; m_targetScreen, which
                    // Target sets for the bottom bar's buttons, is left unset here.
                    Set(settingsButton.GetComponent<ZalnoviaButton>(), "m_targetPopup", new PopupNamesClass { Value = PopupNames.SettingsPopup });
                    break;
                case nameof(PopupNames.SettingsPopup):
                    var settings = prefab.GetComponent<UISettingsPopup>();
                    // Each slider is read from the popup's field by name, and the cast throws
                    // InvalidCastException if that field holds something other than a
                    // ZalnoviaSlider.
                    Volume((ZalnoviaSlider)Field(settings, "m_musicSlider"), settings.SetMusicVolume);
                    Volume((ZalnoviaSlider)Field(settings, "m_sfxSlider"), settings.SetSFXVolume);
                    break;
                case nameof(OverlayNames.BottomBar):
                    var bottomBar = prefab.GetComponent<UIBottomBar>();
                    Target(bottomBar, "m_buttonHome", ScreenNames.HomeScreen);
                    Target(bottomBar, "m_buttonCards", ScreenNames.CardsScreen);
                    Target(bottomBar, "m_buttonStore", ScreenNames.StoreScreen);
                    break;
            }
            if (bars != null)
            {
                // GetComponent gives null when the prefab has no ZalnoviaScreenBase, and
                // AddOverlays would then throw on screen.Overlays.
                AddOverlays(prefab.GetComponent<ZalnoviaScreenBase>(), bars);
            }
        }

        /// <summary>
        /// A volume slider: the range of the volumes the audio manager keeps, from the mixer's floor
        /// to the level they start at, its moves wired to the popup's handler as the prefab wires them.
        /// </summary>
        private static void Volume(ZalnoviaSlider slider, UnityAction<float> handler)
        {
            Set(slider, "m_MinValue", -80f);
            Set(slider, "m_MaxValue", 1f);
            slider.onValueChanged.StandInAddPersistentListener(handler);
        }

        /// <summary>
        /// Adds overlays to those a screen opens as it comes in.
        /// </summary>
        private static void AddOverlays(ZalnoviaScreenBase screen, params OverlayNames[] overlays)
        {
            // Keeps the screen's existing overlays first and appends each new name wrapped in an
            // OverlayNamesClass. For example, Overlays [X] plus s_menuBars gives [X, TopBar,
            // PlayerBar]. Duplicates are not removed, so adding the same bars twice lists them
            // twice.
            Set(screen, "m_overlays", screen.Overlays.Concat(overlays.Select(overlay => new OverlayNamesClass(overlay))).ToArray());
        }

        private static void Target(Component owner, string button, ScreenNames screen)
        {
            // GetField looks for non-public instance fields of the owner's runtime type, and it
            // does not find private fields declared on base classes. A name it cannot find gives
            // null, so GetValue throws NullReferenceException; a field of another type fails the
            // cast.
            var field = (ZalnoviaButton)owner.GetType().GetField(button, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(owner);
            // Each button gets its own ScreenNamesClass wrapper, so the buttons never share one.
            Set(field, "m_targetScreen", new ScreenNamesClass { Value = screen });
        }

        partial void LoadShared(GameObject root)
        {
            Set(Game, "m_palette", Palette());

            // The showroom: its camera rigs, the home rig on a timeline.
            var showroom = Child(root, nameof(Showroom), typeof(Showroom)).GetComponent<Showroom>();
            Fill(showroom, showroom.gameObject, 1);
            // m_homeScreenCameras must already be non-null here, or this call throws before the
            // showroom reaches Game.
            showroom.m_homeScreenCameras.AddComponent<PlayableDirector>();
            Set(Game, "m_showroom", showroom);

            // The game's section of the debug panel.
            Child(root, nameof(DebugGame), typeof(DebugGame));

            // The two offline popups share one title and text, and so do the boot and in-game
            // server error popups, yet each field gets its own Popup call.
            Set(Game, "m_offlinePopup", Popup(LocalisationKeys.POPUP_OFFLINE_TITLE, LocalisationKeys.POPUP_OFFLINE_CONTENT));
            Set(Game, "m_offlineBootPopup", Popup(LocalisationKeys.POPUP_OFFLINE_TITLE, LocalisationKeys.POPUP_OFFLINE_CONTENT));
            Set(Game, "m_serverErrorPopup", Popup(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.SERVER_ERROR));
            Set(Game, "m_serverErrorBootPopup", Popup(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.CONNECTION_TO_SERVER_FAILED));
            Set(Game, "m_upgradeRequiredPopup", Popup(LocalisationKeys.POPUP_UPDATE_REQUIRED_TITLE, LocalisationKeys.GENERAL_SYSTEM_APP_UPGRADE_REQUIRED_MESSAGE));
            Set(Game, "m_matchmakingFailedPopup", Popup(LocalisationKeys.CONNECTION_ERROR_TITLE, LocalisationKeys.MATCHMAKING_FAILED));
            Set(Game, "m_matchDisconnectionPopup", Popup(LocalisationKeys.DISCONNECTED_ERROR_TITLE, LocalisationKeys.DISCONNECTED_ERROR_INFO));
            Set(Game, "m_userBannedPopup", Popup(LocalisationKeys.POPUP_USER_BANNED_TITLE, LocalisationKeys.POPUP_USER_BANNED_CONTENT));

            // Passing true also searches inactive children, and root itself is checked as well;
            // the result is null when there is no NotificationManager.
            var notifications = root.GetComponentInChildren<NotificationManager>(true);
            Set(notifications, "m_notLoggedInForAWhile", Notification("NotLoggedInForAWhile", LocalisationKeys.NOTIFICATION_TITLE_NOT_LOGGED_IN_AWHILE, LocalisationKeys.NOTIFICATION_BODY_NOT_LOGGED_IN_AWHILE));
            Set(notifications, "m_freeCrateReadyToOpen", Notification("FreeCrateReady", LocalisationKeys.NOTIFICATION_TITLE_FREE_CRATE_READY, LocalisationKeys.NOTIFICATION_BODY_FREE_CRATE_READY));
            Set(notifications, "m_supplyCrateUnlocked", Notification("SupplyCrateUnlocked", LocalisationKeys.NOTIFICATION_TITLE_SUPPLY_CRATE_UNLOCKED, LocalisationKeys.NOTIFICATION_BODY_SUPPLY_CRATE_UNLOCKED));
            Set(notifications, "m_noSupplyCrateUnlocking", Notification("NoSupplyCrateUnlocking", LocalisationKeys.NOTIFICATION_TITLE_NO_SUPPLY_CRATE_UNLOCKED, LocalisationKeys.NOTIFICATION_BODY_NO_SUPPLY_CRATE_UNLOCKED));
            Set(notifications, "m_leagueEndingNotification", Notification("LeagueEnding", LocalisationKeys.NOTIFICATION_TITLE_LEAGUE_ENDING, LocalisationKeys.NOTIFICATION_BODY_LEAGUE_ENDING));
            Set(notifications, "m_leagueEndedNotification", Notification("LeagueEnded", LocalisationKeys.NOTIFICATION_TITLE_LEAGUE_ENDED, LocalisationKeys.NOTIFICATION_BODY_LEAGUE_ENDED));
            Set(notifications, "m_sundayMadnessNotification", Notification("SundayMadness", LocalisationKeys.NOTIFICATION_TITLE_SUNDAY_MADNESS, LocalisationKeys.NOTIFICATION_BODY_SUNDAY_MADNESS));
        }

        private UIPopupSettings Popup(LocalisationKeys title, LocalisationKeys content)
        {
            // Every popup made here hides its close button and takes its title and content from
            // localisation keys rather than fixed text.
            return Asset<UIPopupSettings>(popup =>
            {
                popup.ShowCloseButton = false;
                popup.Title = Localised(title);
                popup.Content = Localised(content);
            });
        }

        private static LocalisedString Localised(LocalisationKeys key)
        {
            var text = new LocalisedString(string.Empty);
            // The string is marked as localised and given the wrapped key; its literal text is
            // left empty.
            Set(text, "m_isLocalised", true);
            Set(text, "m_localisationKey", new LocalisationKeysClass(key));
            return text;
        }

        private static ZalnoviaLocalisedNotificationDef Notification(string name, LocalisationKeys title, LocalisationKeys body)
        {
            // Parameters are an empty array rather than null, so code that walks m_parameters
            // needs no null check.
            return new ZalnoviaLocalisedNotificationDef
            {
                m_sNotificationName = name,
                m_sTitle = new LocalisationKeysClass(title),
                m_sBody = new LocalisationKeysClass(body),
                m_parameters = new ZalnoviaNotifications.ZalnoviaHashEntryDef[0]
            };
        }

        /// <summary>
        /// The palette: real colours, blank sprites; one component image per part type and series,
        /// one division sprite per division of the server's content, one background per special
        /// offer background the server's offers name, and a branding per team.
        /// </summary>
        private Palette Palette()
        {
            // With one series and three divisions, each part type gets a single image at index 0,
            // and the division sprites fill indexes 0 to 2.
            const int series = 1;
            const int divisions = 3;
            return Asset<Palette>(palette =>
            {
                palette.SoftTyres = Color.red;
                palette.HardTyres = Color.white;
                // The same blue, (0, 0.3, 1), is used for wet tyres, rare cards, heavy rain and
                // the qualifying round.
                palette.WetTyres = new Color(0f, 0.3f, 1f);
                palette.StarterCard = Color.grey;
                palette.CommonCard = Color.white;
                palette.RareCard = new Color(0f, 0.3f, 1f);
                palette.EpicCard = Color.magenta;
                palette.SoftCurrency = new Color(1f, 0.85f, 0f);
                palette.PremiumCurrency = Color.green;
                palette.GainResourceColor = Color.green;
                palette.LoseResourceColor = Color.red;
                palette.CompareDeltaPositive = Color.green;
                palette.CompareDeltaNegative = Color.red;
                palette.ColorSunny = new Color(1f, 0.9f, 0f);
                palette.ColorPartlyCloudy = new Color(1f, 0.9f, 0.6f);
                palette.ColorCloudy = Color.grey;
                palette.ColorLightRain = new Color(0.5f, 0.7f, 1f);
                palette.ColorHeavyRain = new Color(0f, 0.3f, 1f);
                palette.FrontWingImages = Sprites("FrontWing", series);
                palette.RearWingImages = Sprites("RearWing", series);
                palette.SuspensionImages = Sprites("Suspension", series);
                palette.BrakesImages = Sprites("Brakes", series);
                palette.EngineImages = Sprites("Engine", series);
                palette.GearboxImages = Sprites("Gearbox", series);
                palette.DivisionSprites = Sprites("Division", divisions);
                palette.SpecialOfferBackgrounds = new[] { new Palette.OfferBackground { ReadableName = "Blue", BackgroundSprite = Art<Sprite>("Offers/Blue") } };
                // Distinct drops enum aliases, since GetValues returns a value once for each of
                // its names, and SafetyCar is left out here because its colour is set through
                // SafetyCarBranding below. A colour comes from the team's number, each channel
                // dividing the int remainder by a float so it stays within 0 to 1. For team 4, red
                // is 4 % 3 / 2 = 0.5, green 4 % 5 / 4 = 1 and blue 4 % 7 / 6 ≈ 0.67. Art paths use
                // the enum name, and the helmets add 1 or 2.
                palette.TeamBrandings = Enum.GetValues(typeof(Team)).Cast<Team>().Distinct().Where(team => team != Team.SafetyCar)
                    .Select(team => new Palette.TeamBranding
                    {
                        Team = team,
                        Color = new Color((int)team % 3 / 2f, (int)team % 5 / 4f, (int)team % 7 / 6f),
                        Icon = Art<Sprite>("Teams/" + team),
                        Material = Art<Material>("Teams/" + team),
                        Helmet1Material = Art<Material>("Helmets/" + team + "1"),
                        Helmet2Material = Art<Material>("Helmets/" + team + "2")
                    }).ToArray();
                palette.SafetyCarBranding.Color = new Color(1f, 0.9f, 0f);
                palette.CompareDeltaSame = Color.white;
                palette.UpgradeCardComparison = new Color(0f, 0.9f, 1f);
                palette.ColourBoosts = new Color(1f, 0.5f, 0f);
                palette.RaceWeekendRoundQualifying = new Color(0f, 0.3f, 1f);
                palette.RaceWeekendRoundOpening = new Color(1f, 0.85f, 0f);
                palette.RaceWeekendRoundAllOut = Color.red;
                palette.LowRating = Color.red;
                palette.MedRating = new Color(1f, 0.85f, 0f);
                palette.HighRating = Color.green;
                palette.CardUpgradeReady = Color.green;
                palette.CardUpgradeReadyText = Color.white;
                palette.CardUpgradeNotReady = Color.grey;
                palette.CardUpgradeNotReadyText = Color.white;
            });
        }

        private static Sprite[] Sprites(string name, int count)
        {
            // Indexes run from 0 to count - 1, so Sprites("Division", 3) loads Sprites/Division0,
            // Sprites/Division1 and Sprites/Division2.
            return Enumerable.Range(0, count).Select(i => Art<Sprite>("Sprites/" + name + i)).ToArray();
        }

        /// <summary>
        /// Art: a blank placeholder.
        /// </summary>
        private static T Art<T>(string path) where T : UnityEngine.Object
        {
            return UnityEngine.Resources.Load<T>(path);
        }
    }
}
