/// <summary>
/// Each Update, while a race exists and this is the current screen, checks the game's race mode
/// against the subclass's valid modes; when none matches, it logs the mismatch and passes the
/// current mode to the subclass hook.
/// </summary>
public abstract class MultiplayerModeSyncedScreen : ZalnoviaScreenBase
{
    protected abstract QuaroLia.RaceMode[] validModes { get; }
    protected abstract void matchScreenToCurrentServerMode(QuaroLia.RaceMode mode);

    void Update()
    {
        if (Game.Race!=null && Game.ScreenManager.CurrentScreen==this)
        {
            foreach(QuaroLia.RaceMode testMode in validModes)
            {
                if (Game.RaceMode == testMode)
                {
                    return;
                }
            }
            UnityEngine.Debug.LogFormat("Mismatch between race mode {0} and Current screen {1}, attempting to fix", Game.RaceMode, gameObject.name);
            matchScreenToCurrentServerMode(Game.RaceMode);
        }
    }
}
