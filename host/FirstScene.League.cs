using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
