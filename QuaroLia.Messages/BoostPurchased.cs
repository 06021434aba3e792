/*
 * Carries a boost purchase, made up of store entry and boost ids plus an amount and a currency
 * value, and converts it to and from a 34-byte payload. The payload holds two 16-byte Guids, then
 * one byte each for BoostAmount and Currency. Serialize and Deserialize must keep this same field
 * order.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Notifies the host a boost is purchased and deducts it from the player's balance
        ///
        ///</summary>
    public class BoostPurchased : UDPReliableMessageBase
    {
        /// <summary>
        /// Both id strings go through the Guid(string) constructor, so a malformed id throws
        /// FormatException before any property is set.
        /// </summary>
        public BoostPurchased(string storeEntryId, string boostId, int boostAmount, int currency) {
            StoreEntryId = new Guid(storeEntryId);
            BoostId = new Guid(boostId);
            BoostAmount = boostAmount;
            Currency = currency;
        }

        public BoostPurchased(ByteArrayReader reader) {
            Deserialize(reader);
        }

        public Guid StoreEntryId {
            get; private set;
        }

        public Guid BoostId {
            get; private set;
        } 

        public int BoostAmount {
            get; private set;
        }

        /// <summary>
        /// The value is fixed and is not part of the payload, so the receiver reports the same
        /// constant.
        /// </summary>
        public string CurrencyType {
            get {
                return "hardCurrency";
            }
        }

        public int Currency {
            get; private set;
        }

        public override int GetMessagePayloadType()
        {
            return (int)F1MessageTypes.BoostPurchased;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(StoreEntryId.ToByteArray());
            bytes.AddRange(BoostId.ToByteArray());
            // Only the low byte of each int is written, so BoostAmount and Currency must stay
            // within 0–255; for example, 300 would arrive as 44.
            bytes.Add((byte)BoostAmount);
            bytes.Add((byte)Currency);
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            byte[] guidIdBytes = reader.ReadBytes(16);
            // If the reader yields null or no bytes, the id keeps its default value and reading
            // goes on to the next field.
            if (guidIdBytes != null && guidIdBytes.Length > 0) {
                StoreEntryId = new Guid(guidIdBytes);
            }

            byte[] boostIdBytes = reader.ReadBytes(16);
            if (boostIdBytes != null && boostIdBytes.Length > 0) {
                BoostId = new Guid(boostIdBytes);
            }

            BoostAmount = reader.ReadByte();

            Currency = reader.ReadByte();
        }
    }
}
