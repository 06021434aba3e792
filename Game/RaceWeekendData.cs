/*
 * Holds the configured schedule and economy of one race weekend and works out from the server
 * clock which round is running. CurrentRound checks five Round windows, each stored as start and
 * end seconds, in a fixed order. NextRound, CurrentRoundData, NextRoundData, IsStarted and
 * CurrentRoundLocKey all derive from that one lookup. Every read asks the clock again, so two
 * reads can differ if a window boundary passes between them. Difficulty entries set fees, per-race
 * payouts and prizes, and the player's pick indexes into them through session state.
 */
using System;
using UnityEngine;

[Serializable]
public class RaceWeekendData
{
    /* -------------------------- Public Attributes -------------------------- */

    public bool IsVisible;
    [Header("Info")]
    public string Name;
    public Sprite Logo;
    public Sprite Header;
    public Sprite Track;

    [Header("Rounds")]
    public Round Qualifying1Round;
    public Round Qualifying2Round;
    public Round Qualifying3Round;
    public Round OpeningRound;
    public Round AllOutRound;

    [Header("Difficulties")]
    public Difficulty[] Difficulties;

    /* ---------------------------- Public Methods --------------------------- */

    public bool IsStarted { get { return CurrentRoundData != null; } }

    /// <summary>
    /// Like all round dates, this is in server time (UTC).
    /// </summary>
    public DateTime StartDate { get { return Qualifying1Round.StartDate; } }

    /// <summary>
    /// Yields 0 to 299 from the user data's hash. The remainder of % keeps the sign of the hash, so
    /// it lies between -299 and 299, and Mathf.Abs folds negatives, turning -45 into 45.
    /// </summary>
    public int GetPlayerScore(UserData userData)
    {
        return Mathf.Abs(userData.GetHashCode() % 300);
    }

    public Difficulty PlayerSelectedDifficulty
    {
        // An index outside the Difficulties array throws IndexOutOfRangeException rather than
        // returning null.
        get { return Difficulties[Game.SessionState.RaceWeekendDifficulty]; }
    }

    public bool IsQualifyingRound
    {
        get
        {
            return (CurrentRound == ERaceWeekendRound.Qualifying1
                    || CurrentRound == ERaceWeekendRound.Qualifying2
                    || CurrentRound == ERaceWeekendRound.Qualifying3);
        }
    }

    /* --------------------------- Public Accessors -------------------------- */

    public ERaceWeekendRound CurrentRound
    {
        get
        {
            // Each window includes its start and excludes its end, so at exactly
            // Qualifying1Round.EndDate the Qualifying 1 check fails and the later checks decide.
            // If windows overlap, the first matching check in this order wins.
            DateTime now = Game.ServerTime;

            // Qualifying 1
            if (now >= Qualifying1Round.StartDate && now < Qualifying1Round.EndDate)
            {
                return ERaceWeekendRound.Qualifying1;
            }

            // Qualifying 2
            if (now >= Qualifying2Round.StartDate && now < Qualifying2Round.EndDate)
            {
                return ERaceWeekendRound.Qualifying2;
            }

            // Qualifying 3
            if (now >= Qualifying3Round.StartDate && now < Qualifying3Round.EndDate)
            {
                return ERaceWeekendRound.Qualifying3;
            }

            // Opening round
            if (now >= OpeningRound.StartDate && now < OpeningRound.EndDate)
            {
                return ERaceWeekendRound.Opening;
            }

            // All out round
            if (now >= AllOutRound.StartDate && now < AllOutRound.EndDate)
            {
                return ERaceWeekendRound.AllOut;
            }

            // When no round window contains the server time, this reports None, so callers can
            // tell "outside every round" from "in qualifying 1".
            return ERaceWeekendRound.None;
        }
    }

    public ERaceWeekendRound NextRound
    {
        get
        {
            switch (CurrentRound)
            {
                // Every qualifying round leads to the opening round; AllOut and None both fall
                // through to None.
                case ERaceWeekendRound.Qualifying1: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Qualifying2: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Qualifying3: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Opening: return ERaceWeekendRound.AllOut;
                default: return ERaceWeekendRound.None;
            }
        }
    }

    public Round CurrentRoundData
    {
        get { return GetRound(CurrentRound); }
    }

    public Round NextRoundData
    {
        get { return GetRound(NextRound); }
    }

    public Round GetRound(ERaceWeekendRound round)
    {
        switch (round)
        {
                case ERaceWeekendRound.Qualifying1:     return Qualifying1Round;
                case ERaceWeekendRound.Qualifying2:     return Qualifying2Round;
                case ERaceWeekendRound.Qualifying3:     return Qualifying3Round;
                case ERaceWeekendRound.Opening:         return OpeningRound;
                case ERaceWeekendRound.AllOut:          return AllOutRound;
        }

        // None and any other value outside the five rounds give null, which IsStarted relies on to
        // report false between windows.
        return null;
    }

    public LocalisationKeys CurrentRoundLocKey
    {
        get
        {
            switch (CurrentRound)
            {
                case ERaceWeekendRound.Qualifying1:
                // The three qualifying rounds share one key, so the label does not tell them
                // apart.
                case ERaceWeekendRound.Qualifying2:
                case ERaceWeekendRound.Qualifying3:
                    return LocalisationKeys.QUALIFYING;

                case ERaceWeekendRound.Opening:
                    return LocalisationKeys.RACE_WEEKEND_OPENING_ROUND;

                case ERaceWeekendRound.AllOut:
                    return LocalisationKeys.RACE_WEEKEND_ALL_OUT_ROUND;
            }

            // Only reached for values outside the five rounds, such as None outside every round.
            return LocalisationKeys.None;
        }
    }

    [Serializable]
    public class Round
    {
        /* ------------------------- Public Attributes ------------------------- */

        /// <summary>
        /// Round dates are seconds since 1970-01-01, as Game.ServerTimeUnix counts them.
        /// </summary>
        public int StartDateSeconds;
        public int EndDateSeconds;
        /// <summary>
        /// NumberOfRaces reads Races.Count directly, so a Round whose Races list is null throws on
        /// that read.
        /// </summary>
        public System.Collections.Generic.List<RoundRace> Races;

        /* --------------------------- Public Accessors ------------------------ */

        public int NumberOfRaces { get { return Races.Count; } }

        public bool HasStarted { get { return Game.ServerTime >= StartDate; } }

        public DateTime StartDate
        {
            // TimeSpan takes days, hours, minutes, seconds here, so 86400 gives midnight one day
            // after the base. DateTime comparisons ignore Kind, so HasStarted and CurrentRound
            // compare ticks only.
            get { return new DateTime(1970, 1, 1).Add(new TimeSpan(0, 0, 0, StartDateSeconds)); }
        }

        public DateTime EndDate
        {
            get { return new DateTime(1970, 1, 1).Add(new TimeSpan(0, 0, 0, EndDateSeconds)); }
        }
    }

    [Serializable]
    public class RoundRace
    {
        public F1TrackData Track;
    }

    [Serializable]
    public class Difficulty
    {
        public LocalisationKeysClass Name;
        public Sprite Icon;
        public int EntryFee;
        public int PricePerRace;
        public int WinningPerRace;
        public System.Collections.Generic.List<Prize> Prizes;
    }

    [Serializable]
    public class Prize
    {
        /// <summary>
        /// Boost1 and Boost2 each pair a GUID string with a count, and Crate names the crate type
        /// awarded alongside cards and coins.
        /// </summary>
        public Crate.Type Crate;
        public int TotalCards;
        public int RareCards;
        public int EpicCards;
        public string Boost1Guid;
        public int Boost1Count;
        public string Boost2Guid;
        public int Boost2Count;
        public int Coins;
    }
}
