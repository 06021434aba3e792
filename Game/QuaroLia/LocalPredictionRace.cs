namespace QuaroLia
{
    using System;
    using QuaroLia.Messages;
    using UnityEngineNetStandard;

    ///<summary>

        /// A copy of the race run on the client (ClientRace.CloneAsServerRace) to guess where the cars
        /// are between the server's ticks: set to a tick with SyncTo, run on with Predict
        ///
        ///</summary>
    public class LocalPredictionRace : ServerRace
    {
        public LocalPredictionRace(F1ServerRaceInitializationObject setup) : base(setup)
        {
        }

        /// <summary>
        /// Puts every car where the server's tick has it.
        /// </summary>
        public void SyncTo(RaceTickFast tick)
        {
            TrackLayout layout = TrackLayout;
            foreach (CarTickFast update in tick.TickUpdates)
            {
                if (update.index >= Cars.NumCars)
                {
                    continue;
                }

                ServerCar car = Cars.GetCar(update.index);
                int nextSpan = update.NextSpan;
                int prevSpan = layout.GetPrevSpan(update.NextSpan, car.IsSafetyCar);
                float lapDistance = layout.GetTrackDistanceFromPosition(prevSpan, nextSpan, new HVector2(update.WorldPosX, update.WorldPosY));

                // The sector count says which lap the car is on; a car right by the line may come
                // out on the wrong side of it.
                int lap = update.ElapsedSectors / layout.NumSectors;
                int sector = update.ElapsedSectors % layout.NumSectors;
                if (sector == 0 && lapDistance > layout.TrackDistance * 0.5f)
                {
                    lapDistance -= layout.TrackDistance;
                }
                else if (sector == layout.NumSectors - 1 && lapDistance < layout.TrackDistance * 0.5f)
                {
                    lapDistance += layout.TrackDistance;
                }

                car.Distance = (lap - 1) * layout.TrackDistance + lapDistance;
                car.Speed = (float)Math.Sqrt(update.VelocityX * update.VelocityX + update.VelocityY * update.VelocityY);
                car.ElapsedSectors = update.ElapsedSectors;
                car.CurrentTyres = update.CurrentTyres;
                car.TyreCondition = update.TyreCondition / 100f;
                car.DrivingStyle = update.DrivingStyle;
                car.PitState = update.PitState;
                car.RetiredState = update.RetiredState;
                car.FinishedRace = update.FinishedRace;
            }
            RaceTime = tick.RaceTime;
        }

        /// <summary>
        /// Runs the copy on by deltaTime seconds and gives the tick it reaches.
        /// </summary>
        public RaceTickFast Predict(float deltaTime)
        {
            if (GetState() != SimulationInstanceState.Running)
            {
                SetState(SimulationInstanceState.Running);
            }
            Step(deltaTime);

            var ticks = new CarTickFast[Cars.NumCars];
            foreach (ServerCar car in Cars)
            {
                ticks[car.CarIndex] = CreateCarTick(car);
            }
            return new RaceTickFast(ticks, RaceTime);
        }
    }
}
