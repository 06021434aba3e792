using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fires an event when a lap has been completed during qualifying
/// </summary>
// ReSharper disable once CheckNamespace
public class QualifyingLapSubscriber : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnLapCompleted;
    [SerializeField]
    private UnityEvent OnBothDriversCompleted;

    private void OnEnable()
    {
        // If Game.Race is null when enabled, no laps are reported until the object is enabled
        // again.
        if(Game.Race != null)
        {
            Game.Race.OnCarHasFinishedLap += qualifyCallback;
        }
    }

    private void OnDisable()
    {
        if(Game.Race != null)
        {
            Game.Race.OnCarHasFinishedLap -= qualifyCallback;
        }
    }

    void qualifyCallback(int carIndex)
    {
        // This fires for every car's lap, not only the local player's cars.
        OnLapCompleted.Invoke();

        // Both local player cars, indices 0 and 1, must have qualified.
        if (Game.Race.Cars.GetLocalPlayerCar(0).DidQualify && Game.Race.Cars.GetLocalPlayerCar(1).DidQualify)
        {
            OnBothDriversCompleted.Invoke();
        }
    }
}
