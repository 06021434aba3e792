using System;

namespace QuaroLia
{
    /// <summary>
    /// A boost as a car carries it in a race: its modifiers (fractions, e.g. 0.25 for +25%) and how
    /// many of it the team holds. One boost is used per stint: each pit stop tries to use the next
    /// one, and the boost's modifiers apply while a use is running.
    /// </summary>
    [Serializable]
    public class BoostRaceData
    {
        public string Guid = "";
        public float OvertakeModifier;
        public float BlockModifier;
        public float GripModifier;
        public float SpeedModifier;
        public float CornersModifier;
        public float WetnessModifier;
        public float TyreUseModifier;
        public float FuelUseModifier;

        /// <summary>
        /// Boosts of this kind the team holds at the start of the race.
        /// </summary>
        public int Owned;

        private int m_used;

        public int RemainingUses => Math.Max(Owned - m_used, 0);

        public bool IsActive { get; private set; }

        /// <summary>
        /// Uses one more boost if any is left; with none left the boost stops applying.
        /// </summary>
        public bool TryUse()
        {
            IsActive = RemainingUses > 0;

            if (IsActive)
            {
                m_used++;
            }

            return IsActive;
        }
    }
}
