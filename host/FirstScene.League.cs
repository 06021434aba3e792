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

        partial void LoadLeague(GameObject root)
        {
            Set(Game, "m_raceWeekend", RaceWeekend());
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
                case nameof(PopupNames.RaceWeekendRulesPopup):
                    // Two pages: the rounds, then the prizes.
                    Set(prefab.GetComponent<UIRaceWeekendRulesPopup>(), "m_pages", new[] { Child(prefab, "Rounds"), Child(prefab, "Prizes") });
                    break;
                case nameof(PopupNames.RaceWeekendJoinPopup):
                    Set(prefab.GetComponent<UIRaceWeekendJoinPopup>(), "m_qualifyingRounds", QualifyingRounds(prefab));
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
        /// The race weekend: under way, its first qualifying round running for a day, the rounds
        /// after it a day each, three races a round on the track; two difficulties, each with its
        /// fees and prizes: the first free to enter, the second for the richest.
        /// </summary>
        private RaceWeekendData RaceWeekend()
        {
            var weekend = new RaceWeekendData { IsVisible = true, Name = "RACE_WEEKEND" };
            RaceWeekendData.Round[] rounds = Enumerable.Range(0, 5).Select(day => new RaceWeekendData.Round
            {
                StartDateSeconds = day == 0 ? -3600 : day * 86400,
                EndDateSeconds = (day + 1) * 86400,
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
