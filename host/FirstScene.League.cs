using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The league's, the race weekend's, the liveries' and the AR viewer's scene data and screens.
    public partial class FirstScene
    {
        private const string k_overtakeBoost = "b0000000-0000-4000-8000-000000000001";
        private const string k_gripBoost = "b0000000-0000-4000-8000-000000000002";

        // The server's liveries (stubs/GameServer/content.json), and the catalogue's colours.
        private static readonly string[] s_liveries =
        {
            "11000000-0000-4000-8000-000000000001", "11000000-0000-4000-8000-000000000002", "11000000-0000-4000-8000-000000000003"
        };
        private static readonly Color[] s_colours = { Color.red, Color.white, new Color(0f, 0.3f, 1f), Color.black, new Color(1f, 0.9f, 0f), Color.green };

        private LiveriesDatabase m_liveries;
        private CarLivery m_playerLivery;
        private CarLivery m_rivalLivery;

        partial void LoadLeague(GameObject root)
        {
            Set(Game, "m_raceWeekend", RaceWeekend());
            Set(UnityEngine.Resources.Load<GameObject>(nameof(LiveriesManager)).GetComponent<LiveriesManager>(), "m_database", LiveryCatalogue());
        }

        /// <summary>
        /// The player's and the rival's liveries, of the one catalogue.
        /// </summary>
        private void Liveries()
        {
            LiveryCatalogue();
            Game.PlayerLivery = m_playerLivery;
            Game.RivalLivery = m_rivalLivery;
        }

        /// <summary>
        /// The liveries' one catalogue, which the player's and the rival's liveries, the liveries
        /// manager and the customisation screen share: the server's liveries, each with two colour
        /// presets, and six colours. Made once: like Unity's assets, it and what the game sets on it
        /// (ownership, prices) outlive a scene load.
        /// </summary>
        private LiveriesDatabase LiveryCatalogue()
        {
            if (m_liveries != null)
            {
                return m_liveries;
            }
            LiveryColourSettings[] colours = s_colours.Select((colour, i) => Asset<LiveryColourSettings>(settings =>
            {
                settings.Id = "12000000-0000-4000-8000-00000000000" + (i + 1);
                settings.UIColour = colour;
                settings.Material = Art<Material>("Liveries/Colours/" + (i + 1));
            })).ToArray();
            LiveryColourPreset[] presets = Enumerable.Range(0, colours.Length)
                .Select(i => Asset<LiveryColourPreset>(preset =>
                {
                    preset.Primary = colours[i];
                    preset.Secondary = colours[(i + 1) % colours.Length];
                    preset.Tertiary = colours[(i + 3) % colours.Length];
                })).ToArray();
            LiverySettings[] liveries = s_liveries.Select((id, i) => Asset<LiverySettings>(livery =>
            {
                livery.Id = id;
                livery.Material = Art<Material>("Liveries/Decals/" + (i + 1));
                livery.Presets = new List<LiveryColourPreset> { presets[2 * i], presets[2 * i + 1] };
            })).ToArray();
            m_liveries = Asset<LiveriesDatabase>(database =>
            {
                database.CompleteLiveries = new LiverySettings[0];
                database.Decals = liveries;
                database.Colours = colours;
                database.Presets = presets;
            });
            m_liveries.DefaultLivery = CarLivery(0);
            m_playerLivery = CarLivery(0);
            m_rivalLivery = CarLivery(3);
            return m_liveries;
        }

        /// <summary>
        /// A livery of the catalogue: its first decals, in one of its presets.
        /// </summary>
        private CarLivery CarLivery(int preset)
        {
            return Asset<CarLivery>(livery =>
            {
                Set(livery, "m_database", m_liveries);
                Set(livery, "m_liveryDecals", m_liveries.Decals[0]);
                Set(livery, "m_colourPrimary", m_liveries.Presets[preset].Primary);
                Set(livery, "m_colourSecondary", m_liveries.Presets[preset].Secondary);
                Set(livery, "m_colourTertiary", m_liveries.Presets[preset].Tertiary);
            });
        }

        partial void DressLeague(string name, GameObject prefab)
        {
            switch (name)
            {
                case nameof(ScreenNames.HomeScreen):
                    // The league's button.
                    Button(prefab, "LeagueButton", ScreenNames.LeaderboardScreen);
                    break;
                case nameof(ScreenNames.LeaderboardScreen):
                    var leaderboard = prefab.GetComponent<UILeaderboardScreen>();
                    ContentItem(leaderboard, "m_myLeagueScrollRect", typeof(LeagueScrollerItem));
                    ContentItem(leaderboard, "m_friendLeaderboardScrollRect", typeof(LeagueScrollerItem));
                    ContentItem(leaderboard, "m_globalLeaderboardScrollRect", typeof(LeagueScrollerItem)).GetComponent<LeagueScrollerItem>().LeaderboardType = ELeaderboardType.Global;
                    ContentItem(leaderboard, "m_divisionScrollRect", typeof(UILeagueResultsDivisionScrollerItem));
                    break;
                case nameof(ScreenNames.LeagueEndedScreen):
                    var ended = prefab.GetComponent<UILeagueEndedScreen>();
                    Set(ContentItem(ended, "m_leagueEndedScrollRect", typeof(LeagueScrollerItem)).GetComponent<LeagueScrollerItem>(), "m_isLeagueEndedScreen", true);
                    var division = Child(prefab, "PlayerDivision", typeof(UIGenericItem)).GetComponent<UIGenericItem>();
                    Set(division, "m_boundFields", new[]
                    {
                        new UIGenericItem.FieldBinding { Id = "Icon", Image = Child(division.gameObject, "Icon", typeof(RectTransform), typeof(ZalnoviaImage)).GetComponent<ZalnoviaImage>() },
                        new UIGenericItem.FieldBinding { Id = "Name", Text = Child(division.gameObject, "Name", typeof(RectTransform), typeof(ZalnoviaText)).GetComponent<ZalnoviaText>() }
                    });
                    Set(ended, "m_playerDivision", division);
                    break;
                case nameof(ScreenNames.LeagueDivisionResultsScreen):
                    Set(ContentItem(prefab.GetComponent<UILeagueDivisionResultsScreen>(), "m_leagueScrollRect", typeof(UILeagueResultsDivisionScrollerItem))
                        .GetComponent<UILeagueResultsDivisionScrollerItem>(), "m_isEndOfLeagueDivisionScroll", true);
                    break;
                case nameof(ScreenNames.CarCustomisationScreen):
                    // The catalogue's lists, their items on the player's livery; a button to the
                    // AR viewer.
                    var customisation = prefab.GetComponent<UICarCustomisationScreen>();
                    Set(customisation, "m_database", LiveryCatalogue());
                    Set(customisation, "m_playerLivery", m_playerLivery);
                    foreach (string item in new[] { "m_decalPrefab", "m_colourPrefab", "m_presetPrefab" })
                    {
                        Set(typeof(UICarCustomisationScreen).GetField(item, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(customisation), "m_playerLivery", m_playerLivery);
                    }
                    Button(prefab, "ArButton", ScreenNames.ArVehicleViewer);
                    break;
                case nameof(ScreenNames.ArVehicleViewer):
                    // Five car sizes; the player's livery, then the teams'. What shows once a plane
                    // is found, the car placed or a photo taken starts hidden.
                    var viewer = prefab.GetComponent<UIARVehicleViewer>();
                    foreach (string hidden in new[] { "m_placeCar", "m_carPrefab", "m_buttonCallouts", "m_photoWatermark", "m_screenshotPreview" })
                    {
                        ((GameObject)typeof(UIARVehicleViewer).GetField(hidden, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer)).SetActive(false);
                    }
                    Set(viewer, "m_carScales", new List<float> { 0.25f, 0.5f, 1f, 2f, 4f });
                    Set(viewer, "m_teamOrder", new List<QuaroLia.Team> { QuaroLia.Team.Player, QuaroLia.Team.Rookie, QuaroLia.Team.Ravenhill, QuaroLia.Team.Ferrari });
                    Set(viewer, "m_userLivery", m_playerLivery);
                    break;
                case nameof(PopupNames.RaceWeekendRulesPopup):
                    // Two pages: the rounds, then the prizes.
                    Set(prefab.GetComponent<UIRaceWeekendRulesPopup>(), "m_pages", new[] { Child(prefab, "Rounds"), Child(prefab, "Prizes") });
                    break;
                case nameof(PopupNames.RaceWeekendJoinPopup):
                    Set(prefab.GetComponent<UIRaceWeekendJoinPopup>(), "m_qualifyingRounds", QualifyingRounds(prefab));
                    break;
                case nameof(PopupNames.RaceWeekendScoreboardPopup):
                    // A race's points, and the dash of a race not yet run.
                    Set(prefab.GetComponent<UIRaceWeekendScoreboardPopup>(), "m_hasPoints", Color.white);
                    Set(prefab.GetComponent<UIRaceWeekendScoreboardPopup>(), "m_doesntHavePoints", Color.grey);
                    break;
            }
        }

        /// <summary>
        /// A button that goes to a screen.
        /// </summary>
        private static ZalnoviaButton Button(GameObject prefab, string name, ScreenNames screen)
        {
            var button = Child(prefab, name, typeof(RectTransform), typeof(Image), typeof(ZalnoviaButton)).GetComponent<ZalnoviaButton>();
            Set(button, "m_targetScreen", new ScreenNamesClass(screen));
            return button;
        }

        /// <summary>
        /// The item a screen's scroll rect spawns its rows from: beside its rows, not among them. A
        /// list has no page dots.
        /// </summary>
        private GameObject ContentItem(ZalnoviaScreenBase screen, string scrollRect, Type item)
        {
            var rect = (F1ScrollRect)screen.GetType().GetField(scrollRect, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            GameObject row = Child(rect.gameObject, "Item", typeof(RectTransform), item);
            Fill(row.GetComponent(item), row, 1);
            Set(rect, "m_contentItem", row);
            Set(rect, "m_pageIndicator", null);
            return row;
        }

        /// <summary>
        /// The three qualifying rounds' markers.
        /// </summary>
        private UIRaceWeekendQualifyingRounds QualifyingRounds(GameObject prefab)
        {
            var rounds = Child(prefab, "QualifyingRounds", typeof(UIRaceWeekendQualifyingRounds)).GetComponent<UIRaceWeekendQualifyingRounds>();
            Set(rounds, "m_rounds", Enumerable.Range(1, 3).Select(i => Child(rounds.gameObject, "Qualifying" + i, typeof(Animator)).GetComponent<Animator>()).ToArray());
            return rounds;
        }

        /// <summary>
        /// The race weekend: under way since an hour before the start, its rounds a week each (the
        /// clock may be moved on), three races a round on the track; two difficulties, each with
        /// its fees and prizes: the first free to enter, the second for the richest.
        /// </summary>
        private RaceWeekendData RaceWeekend()
        {
            var weekend = new RaceWeekendData { IsVisible = true, Name = "RACE_WEEKEND" };
            int start = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600;
            RaceWeekendData.Round[] rounds = Enumerable.Range(0, 5).Select(week => new RaceWeekendData.Round
            {
                StartDateSeconds = start + week * 7 * 86400,
                EndDateSeconds = start + (week + 1) * 7 * 86400,
                Races = Enumerable.Range(0, 3).Select(race => new RaceWeekendData.RoundRace { Track = Track() }).ToList()
            }).ToArray();
            weekend.Qualifying1Round = rounds[0];
            weekend.Qualifying2Round = rounds[1];
            weekend.Qualifying3Round = rounds[2];
            weekend.OpeningRound = rounds[3];
            weekend.AllOutRound = rounds[4];
            weekend.Difficulties = new[]
            {
                Difficulty(LocalisationKeys.RACE_WEEKEND_DIFFICULTY_1, 0, 10, 25),
                Difficulty(LocalisationKeys.RACE_WEEKEND_DIFFICULTY_2, 5000, 250, 600),
            };
            return weekend;
        }

        private RaceWeekendData.Difficulty Difficulty(LocalisationKeys name, int entryFee, int pricePerRace, int winningPerRace)
        {
            return new RaceWeekendData.Difficulty
            {
                Name = new LocalisationKeysClass(name),
                EntryFee = entryFee,
                PricePerRace = pricePerRace,
                WinningPerRace = winningPerRace,
                Prizes = new List<RaceWeekendData.Prize>
                {
                    new RaceWeekendData.Prize { Crate = Crate.Type.Gold, TotalCards = 10, RareCards = 2, EpicCards = 1,
                        Boost1Guid = k_overtakeBoost, Boost1Count = 2, Boost2Guid = k_gripBoost, Boost2Count = 1, Coins = 1000 },
                    new RaceWeekendData.Prize { Crate = Crate.Type.Standard, TotalCards = 5, RareCards = 1,
                        Boost1Guid = k_overtakeBoost, Boost1Count = 1, Boost2Guid = k_gripBoost, Boost2Count = 1, Coins = 500 },
                }
            };
        }
    }
}
