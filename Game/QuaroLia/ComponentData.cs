namespace QuaroLia
{
    using System;

    ///<summary>

        /// A car part's stats for the race (ComponentCard.ToStats)
        ///
        ///</summary>
    [Serializable]
    public class ComponentData
    {
        public const float c_FastestPitStopTime = 2f;
        public const float c_SlowestPitStopTime = 4f;

        public int Power;
        public int Aero;
        public int Grip;
        public int Reliability;

        /// <summary>
        /// Seconds this part adds to a stop's service.
        /// </summary>
        public float PitStopTime = c_SlowestPitStopTime;

        /// <summary>
        /// A copy with every stat multiplied by the modifier; a better part also pits faster.
        /// </summary>
        public ComponentData Scaled(float modifier)
        {
            return new ComponentData
            {
                Power = (int)Math.Round(Power * modifier),
                Aero = (int)Math.Round(Aero * modifier),
                Grip = (int)Math.Round(Grip * modifier),
                Reliability = (int)Math.Round(Reliability * modifier),
                PitStopTime = modifier > 0f ? PitStopTime / modifier : PitStopTime
            };
        }
    }
}
