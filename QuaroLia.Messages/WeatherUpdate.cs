namespace QuaroLia.Messages
{
    using System;
    using System.Collections.Generic;
    using Zalnovia.Core.UDP;


    ///<summary>

        /// Sent from host to clients when the weather changes, with the forecast from now on
        ///
        ///</summary>
    public class WeatherUpdate : UDPReliableMessageBase
    {
        /// <summary>
        /// Entry 0 is the weather from now on, entry 1 the weather after NextChangeTime, and so on.
        /// </summary>
        public WeatherType[] Forecast;
        /// <summary>
        /// One temperature per forecast entry.
        /// </summary>
        public byte[] TemperatureForecast;
        /// <summary>
        /// Race time at which the weather changes to the next forecast entry.
        /// </summary>
        public float NextChangeTime;

        public WeatherUpdate(WeatherType[] forecast, byte[] temperatureForecast, float nextChangeTime)
        {
            Forecast = forecast;
            TemperatureForecast = temperatureForecast;
            NextChangeTime = nextChangeTime;
        }

        public WeatherUpdate(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int) F1MessageTypes.ScheduleWeatherChange;
        }

        public override int GetProtocolId()
        {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Layout is the change time (4 bytes), a count byte, then a weather byte and a
        /// temperature byte per forecast entry.
        /// </summary>
        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(NextChangeTime));
            bytes.Add((byte)Forecast.Length);
            for (int i = 0; i < Forecast.Length; i++)
            {
                bytes.Add((byte)Forecast[i]);
                bytes.Add(TemperatureForecast[i]);
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            NextChangeTime = reader.ReadFloat();
            int count = reader.ReadByte();
            Forecast = new WeatherType[count];
            TemperatureForecast = new byte[count];
            for (int i = 0; i < count; i++)
            {
                Forecast[i] = (WeatherType)reader.ReadByte();
                TemperatureForecast[i] = reader.ReadByte();
            }
        }
    }
}
