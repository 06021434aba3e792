namespace QuaroLia
{
    using System;
    using UnityEngineNetStandard;

    ///<summary>

        /// One point of a track layout: the left and right edges of the track there, the widths of
        /// what lies beyond each edge, and what the point is for (a pit box, a garage...)
        ///
        ///</summary>
    [Serializable]
    public class AITrackPoint
    {
        public enum EType
        {
            Normal,
            PitStop,
            OpponentPit,
            PitNearer,
            PitFurther,
            GarageStart,
            GarageMid4,
            GarageMid5,
            GarageMid6,
            GarageMid7,
            GarageMid8,
            GarageMid9,
            GarageMid10,
            GarageMid11,
            GarageMid12,
            Garage,
            Garagemid13,
        }

        public EType Type = EType.Normal;
        public HVector3 PositionLeft;
        public HVector3 PositionRight;

        public float AsphaltWidthLeft;
        public float AsphaltWidthRight;
        public float KerbWidthLeft;
        public float KerbWidthRight;
        public float GravelWidthLeft;
        public float GravelWidthRight;
        public float RunOffWidthLeft;
        public float RunOffWidthRight;

        /// <summary>
        /// The span that starts at this point; set when the layout is baked.
        /// </summary>
        [NonSerialized] public int FirstSpan;

        public HVector3 Position
        {
            get { return HVector3.Lerp(PositionLeft, PositionRight, 0.5f); }
        }

        /// <summary>
        /// Pit boxes and garages lie along the pit lane.
        /// </summary>
        public bool IsPitLane
        {
            get { return Type != EType.Normal; }
        }
    }
}
