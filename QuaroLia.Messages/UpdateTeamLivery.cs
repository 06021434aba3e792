namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent from host to clients with the livery and colours a team races in
        ///
        ///</summary>
    public class UpdateTeamLivery : UDPReliableMessageBase
    {
        public int TeamIndex;
        /// <summary>
        /// False when the team has no livery of its own; the GUIDs are then empty.
        /// </summary>
        public bool HasLivery;
        public Guid Livery;
        public Guid ColourPrimary;
        public Guid ColourSecondary;
        public Guid ColourTertiary;
        public UpdateTeamLivery(int teamIndex, Guid livery, Guid colourPrimary, Guid colourSecondary, Guid colourTertiary)
        {
            TeamIndex = teamIndex;
            HasLivery = livery != Guid.Empty;
            Livery = livery;
            ColourPrimary = colourPrimary;
            ColourSecondary = colourSecondary;
            ColourTertiary = colourTertiary;
        }

        public UpdateTeamLivery(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.UpdateTeamLivery;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is 66 bytes: team index, the HasLivery flag, then the four GUIDs.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add((byte)TeamIndex);
            bytes.Add(HasLivery ? (byte)1 : (byte)0);
            bytes.AddRange(Livery.ToByteArray());
            bytes.AddRange(ColourPrimary.ToByteArray());
            bytes.AddRange(ColourSecondary.ToByteArray());
            bytes.AddRange(ColourTertiary.ToByteArray());
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            TeamIndex = reader.ReadByte();
            HasLivery = reader.ReadBool();
            Livery = new Guid(reader.ReadBytes(16));
            ColourPrimary = new Guid(reader.ReadBytes(16));
            ColourSecondary = new Guid(reader.ReadBytes(16));
            ColourTertiary = new Guid(reader.ReadBytes(16));
        }
    }
}
