using UnityEngine;

/// <summary>
/// A race HUD piece that brings itself up to date every frame while a race with cars is on.
/// </summary>
public abstract class UpdateDuringRace : MonoBehaviour
{
    protected abstract void refresh();

    protected virtual void OnEnable()
    {
        if (isRaceOn())
        {
            refresh();
        }
    }

    protected virtual void OnDisable()
    {
    }

    private void Update()
    {
        if (isRaceOn())
        {
            refresh();
        }
    }

    private static bool isRaceOn()
    {
        return Game.Race != null && Game.Race.Cars.NumCars > 0;
    }
}
