namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent from host to a client with the boosts its opponent's two drivers have equipped
        ///
        ///</summary>
    public class UpdateOpponentBoosts : UDPReliableMessageBase
    {
        /// <summary>
        /// One entry per driver of the opponent's team, Guid.Empty for none.
        /// </summary>
        public Guid[] BoostGuids;
        public UpdateOpponentBoosts(Guid[] boostGuids)
        {
            BoostGuids = boostGuids;
        }

        public UpdateOpponentBoosts(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.UpdateOpponentBoosts;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is a count byte, then 16 bytes per GUID.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.Add((byte)BoostGuids.Length);
            foreach (Guid id in BoostGuids)
            {
                bytes.AddRange(id.ToByteArray());
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            BoostGuids = new Guid[reader.ReadByte()];
            for (int i = 0; i < BoostGuids.Length; i++)
            {
                BoostGuids[i] = new Guid(reader.ReadBytes(16));
            }
        }
    }
}
