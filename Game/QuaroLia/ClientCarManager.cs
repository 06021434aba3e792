/*
 * Finds a car among the manager's own enumerated cars by driver index, with one lookup limited to
 * local-player cars and one to rival cars; each scan returns the first match.
 */
using UnityEngine;

namespace QuaroLia
{
    public class ClientCarManager : CarManager<ClientCar>
    {
        public ClientCar GetLocalPlayerCar(int driverIndex)
        {
            foreach (ClientCar car in this)
            {
                if (car.IsLocalPlayer && car.DriverIndex == driverIndex)
                {
                    return car;
                }
            }
            // Returns null when no local-player car has this index, so callers must check before
            // use.
            return null;
        }

        public ClientCar GetRivalCar(int driverIndex)
        {
            foreach (ClientCar car in this)
            {
                if (car.IsRival && car.DriverIndex == driverIndex)
                {
                    return car;
                }
            }
            // Null here means no rival car carries this driver index.
            return null;
        }
    }
}
