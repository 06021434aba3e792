namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent by a client to buy boosts from a store entry during the race; answered by BoostPurchased
        ///
        ///</summary>
    public class PurchaseBoosts : UDPReliableMessageBase
    {
        public Guid StoreEntryId;
        /// <summary>
        /// One byte on the wire, so 0 to 255.
        /// </summary>
        public int Amount;
        public PurchaseBoosts(Guid storeEntryId, int amount)
        {
            StoreEntryId = storeEntryId;
            Amount = amount;
        }

        public PurchaseBoosts(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.PurchaseBoosts;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is 17 bytes: the store entry GUID, then the amount.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(StoreEntryId.ToByteArray());
            bytes.Add((byte)Amount);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            StoreEntryId = new Guid(reader.ReadBytes(16));
            Amount = reader.ReadByte();
        }
    }
}
