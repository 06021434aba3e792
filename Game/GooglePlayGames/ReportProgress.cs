/*
 * Delegate taking an id, a double progress and an Action<bool> callback.
 */
namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, System.Action<bool> callback);
}
