/*
 * Packs qualifying weather, temperature, four alternative-tyre runs and a variable list of lap
 * times into one reliable message. The lap times have no count on the wire, because Deserialize
 * infers it from how many bytes remain, so they must stay the last field.
 */
namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zalnovia.Core.UDP;
    using Newtonsoft.Json;
    using UnityEngineNetStandard;

    ///<summary>

        /// Sent from host to individual clients to tell results of qualifying for race swap.
        ///
        ///</summary>
    public class QualifyingResults : UDPReliableMessageBase
    {
        public WeatherType Weather;
        public byte Temperature;
        public float[] LapTimes;
        public QualifyingRun[] AltTyreRuns = new QualifyingRun[4];

        public QualifyingResults(WeatherType weather, byte temperature, float[] laptimes, QualifyingRun[] altTyreRuns)
        {
            Weather = weather;
            this.Temperature = temperature;
            LapTimes = laptimes;
            AltTyreRuns = altTyreRuns;
        }

        public QualifyingResults(ByteArrayReader reader)
        {
            Deserialize(reader);
        }


        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.QualifyingResults;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add((byte)Weather);
            bytes.Add(Temperature);

            // Each run takes 5 bytes, a tyre byte and a float time. Deserialize always reads
            // exactly four runs, so AltTyreRuns must hold four entries or every later value is
            // misread.
            foreach (var run in AltTyreRuns) {
                bytes.Add((byte)run.Tyres);
                bytes.AddRange(BitConverter.GetBytes(run.Time));
            }

            foreach (var run in LapTimes)
            {
                bytes.AddRange(BitConverter.GetBytes(run));

            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            Weather = (WeatherType) reader.ReadByte();
            Temperature = reader.ReadByte();
            
            AltTyreRuns = new QualifyingRun[4];
            for (int i = 0; i < 4; i++) {
                ETyreType tyre = (ETyreType) reader.ReadByte();
                float time = reader.ReadFloat();
                AltTyreRuns[i] = new QualifyingRun(tyre, time);
            }
            // After the 2 header bytes and the 20 run bytes, the rest is lap times at 4 bytes
            // each; for example, a 34-byte payload leaves 12 bytes, which give 3 lap times.
            int numTimes = reader.GetBytesLeft() / 4;
            LapTimes = new float[numTimes];
            for (int i = 0; i < numTimes; i++)
            {
                LapTimes[i] = reader.ReadFloat();
            }
        }
    }
}
