namespace QuaroLia
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Zalnovia.Core.UDP;

    ///<summary>

        /// What a racer shows the others: name, social id, flags and loadout
        ///
        ///</summary>
    public class PlayerMatchmakingData
    {
        public string Name { get; private set; }
        /// <summary>
        /// 0 when the player has no social account.
        /// </summary>
        public long SocialID { get; private set; }
        public int FlagCount { get; private set; }
        public TeamLoadoutData Loadout { get; private set; }

        public PlayerMatchmakingData(string name, long socialId, int flagCount, TeamLoadoutData loadout)
        {
            Name = name ?? "";
            SocialID = socialId;
            FlagCount = flagCount;
            Loadout = loadout ?? new TeamLoadoutData();
        }

        /// <summary>
        /// Layout is the name (two-byte length, then ASCII), the social id (8 bytes), the flag count
        /// (4 bytes), then for each loadout card its GUID string and its level (2 bytes).
        /// </summary>
        public byte[] ToBytes()
        {
            var bytes = new List<byte>();
            AddString(bytes, Name);
            bytes.AddRange(BitConverter.GetBytes(SocialID));
            bytes.AddRange(BitConverter.GetBytes((uint)FlagCount));
            foreach (CardIdentifier card in Loadout.Cards())
            {
                AddString(bytes, card.Guid ?? "");
                bytes.AddRange(BitConverter.GetBytes((ushort)card.Level));
            }
            return bytes.ToArray();
        }

        public static PlayerMatchmakingData Deserialize(ByteArrayReader reader)
        {
            string name = reader.ReadString();
            long socialId = BitConverter.ToInt64(reader.ReadBytes(8), 0);
            int flagCount = (int)reader.ReadUInt32();
            var loadout = new TeamLoadoutData();
            foreach (CardIdentifier card in loadout.Cards())
            {
                card.Guid = reader.ReadString();
                card.Level = reader.ReadUInt16();
            }
            return new PlayerMatchmakingData(name, socialId, flagCount, loadout);
        }

        private static void AddString(List<byte> bytes, string value)
        {
            bytes.AddRange(BitConverter.GetBytes((ushort)value.Length));
            bytes.AddRange(Encoding.ASCII.GetBytes(value));
        }
    }
}
