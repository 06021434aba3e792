/*
 * Turns an incoming message-type number and its reader into the matching message object, and
 * defines the protocol version that every message here reports from GetProtocolId.
 * DeserializeMessage first rejects numbers outside F1MessageTypes, then picks a class with a
 * switch. Messages with payloads are built from the reader, while payload-less ones use their
 * parameterless constructor and leave the reader untouched. Failures are logged and turned into
 * null, so callers must treat null as a dropped message.
 */
namespace QuaroLia
{
    using System;
    using QuaroLia.Messages;
    using Zalnovia.Core.UDP;

    ///<summary>

        /// Matches up payload type with custom message instance
        ///
        ///</summary>
    public class F1UDPMessageFactory : UDPMessageFactory
    {
        /// <summary>
        /// Every message class here returns this value from GetProtocolId, so changing it changes
        /// the version stamped on all of them at once.
        /// </summary>
        public const byte c_ProtocolVersion = 2;

        public F1UDPMessageFactory() : base()
        {
        }

        public int GetProtocolVersion() {
            return F1UDPMessageFactory.c_ProtocolVersion;
        }

        /// <summary>
        /// Returns the message object or null. Null comes from an undefined type number, from a
        /// defined type with no case in the switch, or from any exception thrown while a
        /// constructor reads the payload.
        /// </summary>
        public UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader)
        {
            // Enum.IsDefined drops numbers with no F1MessageTypes member before the cast below
            // could produce an unnamed enum value.
            if (!Enum.IsDefined(typeof(F1MessageTypes), messageType)) {
                HDebug.Log($"Ignoring undefined message type {messageType}");
                return null;
            }
            
            F1MessageTypes type = (F1MessageTypes) messageType;
            try {
                switch(type) {
                    #region handshake

                    // Cases built without the reader, such as this one, consume no payload bytes.
                    case F1MessageTypes.QualifyingPlayerLoaded:
                        return new QualifyingPlayerLoaded();
                    case F1MessageTypes.QualifyingPlayerFinishedAnim:
                        return new QualifyingPlayerFinishedAnim();
                    case F1MessageTypes.QualifyingSendOut:
                        return new QualifyingSendOut(reader);
                    case F1MessageTypes.QualifyingPlayerReadyUp:
                        return new QualifyingPlayerReadyUp(reader);
                    case F1MessageTypes.SetBoost:
                        return new SetBoost(reader);
                    case F1MessageTypes.SetDrivingStyle:
                        return new SetDrivingStyle(reader);
                    case F1MessageTypes.ForfeitRace:
                        return new ForfeitRace();

                    #endregion handshake

                    #region race

                    case F1MessageTypes.QualifyingResults:
                        return new QualifyingResults(reader);
                    case F1MessageTypes.QualifyingFinishCountdown:
                        return new QualifyingFinishCountdown(reader);
                    case F1MessageTypes.RaceReady:
                        return new RaceReady(reader);
                    case F1MessageTypes.RaceCountdown:
                        return new RaceCountDown(reader);
                    case F1MessageTypes.RaceStarted:
                        return new RaceStarted();
                    case F1MessageTypes.RaceFinished:
                        return new RaceFinished(reader);
                    case F1MessageTypes.CarHasFinishedSector:
                        return new CarFinishedSector(reader);
                    case F1MessageTypes.CarHasFinishedLap:
                        return new CarFinishedLap(reader);
                    case F1MessageTypes.RaceTickFast:
                        return new RaceTickFast(reader);
                    case F1MessageTypes.RaceTickSlow:
                        return new RaceTickSlow(reader);
                    // The ScheduleWeatherChange type is decoded by the WeatherUpdate class.
                    case F1MessageTypes.ScheduleWeatherChange:
                        return new WeatherUpdate(reader);
                    case F1MessageTypes.RaceModeSync:
                        return new RaceModeSync(reader);
                    case F1MessageTypes.PlayerSwappedForBot:
                        return new PlayerSwappedForBot();
                    
                    #endregion race
                    #region debug
                    case F1MessageTypes.DebugMakeThisFinalLap:
                        return new DebugMakeThisFinalLap();
                    case F1MessageTypes.DebugEndMatch:
                        return new DebugEndMatch(reader);
                    case F1MessageTypes.DebugCarBreakdown:
                        return new DebugCarBreakdown(reader);
                    #endregion
                    #region experiments
                    case F1MessageTypes.PurchaseBoosts:
                        return new PurchaseBoosts(reader);
                    case F1MessageTypes.BoostPurchased:
                        return new BoostPurchased(reader);
                    case F1MessageTypes.UpdateTeamLivery:
                        return new UpdateTeamLivery(reader);
                    case F1MessageTypes.UpdateOpponentBoosts:
                        return new UpdateOpponentBoosts(reader);

                    #endregion experiments
                    #region pitstop
                    case F1MessageTypes.SetPitState:
                        return new SetPitState(reader);
                    case F1MessageTypes.SetStartingTyres:
                        return new SetStartingTyres(reader);
                    case F1MessageTypes.TyresChangeStart:
                        return new TyresChangeStart(reader);
                    #endregion pitstop
                    // Defined types without a case land here and also yield null; for example,
                    // MatchmakeRedirect is in F1MessageTypes but has no branch.
                    default:
                        HDebug.Log($"Ignoring undefined message type {messageType}");
                        return null;
                }
            } catch (Exception e) {
                HDebug.Log($"Deserialization failed for {messageType}: {e}");
                return null;
            }
        }

    }
}
