// Stand-in for the game's race simulation (the race server's library is not here): the editor's
// tool that times qualifying laps of a track with the best and the worst cars.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QuaroLia;

public class QualifyingStatsRunner
{
    private readonly string m_trackName;
    private readonly int m_runs;
    private readonly List<float[]> m_times = new List<float[]>();

    public QualifyingStatsRunner(string trackName, int runs)
    {
        m_trackName = trackName;
        m_runs = runs;
    }

    /// <summary>
    /// Reads the track's layout from JSONFolder/TrackLayout/&lt;track&gt;.json and times laps on
    /// soft and hard tyres in the dry and on inters in the wet, for the best and the worst car.
    /// </summary>
    public void Run()
    {
        string path = Path.Combine(DataService.JSONFolder, "TrackLayout", m_trackName + ".json");
        var layout = JsonConvert.DeserializeObject<TrackLayout>(File.ReadAllText(path));
        layout.Bake();

        for (int run = 0; run < m_runs; run++)
        {
            var race = new ServerRace(new F1ServerRaceInitializationObject
            {
                layout = layout,
                gameRules = new GameRules(),
                weather = new Weather(),
                players = new CarStats[0],
                aiTeams = new[] { CarStats.MaxLoadout(), CarStats.MinLoadout() }
            });
            race.Init();
            ServerCar best = race.Cars.GetCar(0, 0);
            ServerCar worst = race.Cars.GetCar(1, 0);
            m_times.Add(new[]
            {
                race.GetQualifyingLapTime(best, ETyreType.Soft, 0f), race.GetQualifyingLapTime(worst, ETyreType.Soft, 0f),
                race.GetQualifyingLapTime(best, ETyreType.Hard, 0f), race.GetQualifyingLapTime(worst, ETyreType.Hard, 0f),
                race.GetQualifyingLapTime(best, ETyreType.Inter, 1f), race.GetQualifyingLapTime(worst, ETyreType.Inter, 1f)
            });
        }
    }

    /// <summary>
    /// Soft best and worst, hard best and worst, wet best and worst, averaged over the runs.
    /// </summary>
    public float[] GetAverageTimes()
    {
        var average = new float[6];
        foreach (float[] times in m_times)
        {
            for (int i = 0; i < average.Length; i++)
            {
                average[i] += times[i] / m_times.Count;
            }
        }
        return average;
    }
}
