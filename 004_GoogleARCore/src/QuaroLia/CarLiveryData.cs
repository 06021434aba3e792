using System;

namespace QuaroLia
{
    /// <summary>
    /// A team's livery as the race knows it: the livery GUID and its three colour GUIDs.
    /// </summary>
    [Serializable]
    public class CarLiveryData
    {
        public string Livery = "";
        public string ColourPrimary = "";
        public string ColourSecondary = "";
        public string ColourTertiary = "";
    }
}
