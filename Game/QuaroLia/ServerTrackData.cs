namespace QuaroLia
{
    using System;

    ///<summary>

        /// What the race server knows of a track (F1TrackData.ToServerTrackData, exported as JSON)
        ///
        ///</summary>
    [Serializable]
    public class ServerTrackData
    {
        public string id;
        public string trackGuid;
        public int lapcount;
        public Weather weather;
        public float bestSoftTime;
        public float worstSoftTime;
        public float bestHardTime;
        public float worstHardTime;
        public float bestWetTime;
        public float worstWetTime;
    }
}
