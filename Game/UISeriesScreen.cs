using UnityEngine;

/// <summary>
/// The series to race in, one SeriesItem each; a tap on one selects its series and goes to
/// matchmaking.
/// </summary>
public class UISeriesScreen : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("Series Screen")]
    private F1ScrollRect m_seriesScrollRect = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        int count = 0;
        while (Game.SeriesList.GetSeries(count) != null)
        {
            count++;
        }
        m_seriesScrollRect.SpawnItems(count);

        // Each item's button selects its own series.
        foreach (SeriesItem item in m_seriesScrollRect.GetComponentsInChildren<SeriesItem>())
        {
            SeriesItem listed = item;
            ZalnoviaButton button = item.GetComponentInChildren<ZalnoviaButton>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => SelectSeries(listed.Index));
        }
    }

    /// <summary>
    /// Selects the series at this place in the list (the series shown in it) and looks for a
    /// match in it.
    /// </summary>
    public void SelectSeries(int index)
    {
        // The wait between matchmaking queues holds the items back.
        if (!Game.MatchMaking.CanStartMatchmaking)
        {
            return;
        }

        Game.SeriesList.SelectSeries(System.Array.IndexOf(Game.SeriesList.m_series, Game.SeriesList.GetSeries(index)));
        GoToScreen(ScreenNames.MatchmakingScreen);
    }
}
