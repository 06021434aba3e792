namespace QuaroLia
{
    using System;

    ///<summary>

        /// A driver's stats for the race (DriverCard.ToStats)
        ///
        ///</summary>
    [Serializable]
    public class DriverData
    {
        public int Overtaking;
        public int Blocking;
        public int Smoothness;
        public int FuelUse;
        public int TyreUse;
        public int WetnessAbility;

        /// <summary>
        /// A copy with every stat multiplied by the modifier.
        /// </summary>
        public DriverData Scaled(float modifier)
        {
            return new DriverData
            {
                Overtaking = scale(Overtaking, modifier),
                Blocking = scale(Blocking, modifier),
                Smoothness = scale(Smoothness, modifier),
                FuelUse = scale(FuelUse, modifier),
                TyreUse = scale(TyreUse, modifier),
                WetnessAbility = scale(WetnessAbility, modifier)
            };
        }

        private static int scale(int stat, float modifier)
        {
            return (int)Math.Round(stat * modifier);
        }
    }
}
