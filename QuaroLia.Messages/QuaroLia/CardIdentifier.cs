namespace QuaroLia
{
    using System;

    ///<summary>

        /// A card in a loadout: its GUID and level
        ///
        ///</summary>
    [Serializable]
    public class CardIdentifier
    {
        public string Guid = "";
        public int Level;
    }
}
