namespace QuaroLia
{
    using System;

    ///<summary>

        /// A team's livery as the race passes it on: the livery and its three colours, as GUID strings
        ///
        ///</summary>
    [Serializable]
    public class CarLiveryData
    {
        public string Livery;
        public string ColourPrimary;
        public string ColourSecondary;
        public string ColourTertiary;
    }
}
