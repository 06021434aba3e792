/*
 * Defines a track asset that holds race metadata, the race and qualifying scene names or a prefab
 * name, sprites, and qualifying lap-time bounds. Load chooses between two paths: if a race scene
 * is named it loads that scene additively, and otherwise it loads a prefab from Resources
 * asynchronously. A coroutine then polls the shared resourceRequest, activates the scene or
 * instantiates the prefab, waits for RaceManager, and finally invokes onReady. LoadQualifying
 * chains a qualifying scene onto a finished race load. The unload methods clear resourceRequest,
 * and UnloadRace also clears prefab, so that Load accepts a new call.
 */
using QuaroLia;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "F1/Track Data")]
public class F1TrackData : ExportableScriptableObject
{
    [Header("Meta Data")]
    public string LapRecord = "00:00.000";
    public string GrandPrixName;
    [Tooltip("In Meters")]
    public int TrackLength = 3337;
    public int NumberOfCorners = 10;
    [Range(1, 50)]
    public int NumberOfLaps;
    [Range(0, 100)]
    public int TimeAtFullThrottle = 50;

    public enum Rating { Low, Medium, High }

    public Rating CornerRating = Rating.Medium;
    public Rating StraightsRating = Rating.Medium;

    public string TrackDataGUID;

    [FormerlySerializedAs("GUID")]
    public string TrackLayoutGUID;

    /// <summary>
    /// Selects the scene path over the prefab path in Load, CheckRaceLoadState and UnloadRace; a
    /// name that is empty or only whitespace means there is no scene.
    /// </summary>
    public bool HasScene
    {
        get
        {
            return !string.IsNullOrWhiteSpace(RaceSceneName);
        }
    }

    public bool HasQualifyingScene
    {
        get
        {
            return !string.IsNullOrWhiteSpace(QualifyingSceneName);
        }
    }

    public string PrefabName;
    public string RaceScene;
    [Header("Custom Scenes")]
    public string QualifyingScene;

    public string RaceSceneName
    {
        get { return RaceScene; }
    }

    public string QualifyingSceneName
    {
        get { return QualifyingScene; }
    }

    [NonSerialized] protected AsyncOperation resourceRequest;

    [NonSerialized] protected GameObject prefab;

    public Sprite TrackLayout;

    [NonSerialized] protected Action onReady;

    /// <summary>
    /// Returns at once while a request or a prefab is still held, so a second call before an unload
    /// is ignored and its callback is never run. The callback is kept in a field because the
    /// coroutine reads it later. The coroutine runs on Game.Get because a ScriptableObject cannot
    /// run coroutines itself.
    /// </summary>
    public void Load(Action onReady)
    {
        if (resourceRequest != null || prefab != null)
            return;

        this.onReady = onReady;

        if (HasScene)
            resourceRequest = SceneManager.LoadSceneAsync(RaceSceneName, LoadSceneMode.Additive);
        else
            resourceRequest = Resources.LoadAsync("Tracks/" + PrefabName);

        Game.Get.StartCoroutine(CheckRaceLoadState());
    }

    public void LoadQualifying(Action onReady)
    {
        if (HasQualifyingScene)
        {
            // This wrapper runs only after the race load finishes. It swaps onReady for the
            // caller's callback and reuses resourceRequest for the qualifying scene operation. The
            // caller is therefore notified only once qualifying is ready, with the RaceManager
            // object disabled.
            Load(delegate
            {
                this.onReady = onReady;
                resourceRequest = SceneManager.LoadSceneAsync(QualifyingSceneName, LoadSceneMode.Additive);

                RaceManager.Instance.gameObject.SetActive(false);

                Game.Get.StartCoroutine(CheckQualifyingLoadState());
            });
        }
        else
        {
            Load(onReady);
        }
    }

    private IEnumerator CheckQualifyingLoadState()
    {
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        // Making the qualifying scene active sends newly created objects into it until
        // UnloadQualifying restores the race scene.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(QualifyingSceneName));

        onReady?.Invoke();
    }

    private IEnumerator CheckRaceLoadState()
    {
        while (!resourceRequest.isDone)
        {
            yield return null;
        }

        //Set current scene's track loading as done
        if (HasScene)
        {
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(RaceSceneName));
        }
        else
        {
            // The cast holds only because the no-scene branch of Load created this request with
            // Resources.LoadAsync.
            prefab = (GameObject) ((ResourceRequest) resourceRequest).asset;

            Instantiate(prefab, Vector3.zero, Quaternion.identity);
        }

        //Wait during the initial frame, to allow any configuration to be done within the track before it's set up
        yield return null;

        // Polls every frame with no timeout until some RaceManager exists after the track has
        // loaded.
        while (!RaceManager.HasInstance)
        {
            yield return null;
        }

        // The track data comes from the current Game.Race and not from this asset.
        RaceManager.TrackData = Game.Race.TrackData;

        //Message out that the track is ready
        EventRouter.Global.RouteEvent(F1EventCode.TrackSet);

        RaceManager.Setup();
        ZalnoviaSingleton<AnalyticsCollector>.Get.TrackLoadFinish();

        //if this is a server lement, give the track data to the Fake Server
        FakeServer.Race?.OverwriteTrackLayout(Game.Race.Track.Layout);

        onReady?.Invoke();
    }

    /// <summary>
    /// Reverses LoadQualifying by unloading the qualifying scene if it is loaded, re-enabling
    /// RaceManager and making the race scene active again. The race stays loaded. Because prefab is
    /// not cleared here, Load still ignores calls on prefab-based tracks.
    /// </summary>
    public void UnloadQualifying()
    {
        if (HasQualifyingScene)
        {
            var scene = SceneManager.GetSceneByName(QualifyingSceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                SceneManager.UnloadSceneAsync(QualifyingSceneName);
            }

            if (RaceManager.HasInstance)
            {
                RaceManager.Instance.gameObject.SetActive(true);
            }
        }

        if (HasScene)
        {
            var scene = SceneManager.GetSceneByName(RaceSceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                SceneManager.SetActiveScene(scene);
            }
        }

        resourceRequest = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// For a scene track it unloads the scene. For a prefab track it destroys the RaceManager
    /// instance and drops the prefab reference. Nulling both fields allows the next Load to run.
    /// </summary>
    public void UnloadRace()
    {
        if (HasScene)
        {
            var scene = SceneManager.GetSceneByName(RaceSceneName);
            if (scene.IsValid() && scene.isLoaded)
            {
                SceneManager.UnloadSceneAsync(RaceSceneName);
            }
        }
        else
        {
            RaceManager.DestroyInstance();
            prefab = null;
        }

        resourceRequest = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Writes pretty-printed JSON to JSON/ServerTrackData/&lt;asset name&gt;.json relative to the
    /// working directory. CreateDirectory has no effect when the folder already exists.
    /// </summary>
    public override void Export()
    {
        var t = ToServerTrackData();
        string serverTrackData = JsonUtility.ToJson(t, true);

        Directory.CreateDirectory($"JSON/{nameof(ServerTrackData)}");

        File.WriteAllText($"JSON/{nameof(ServerTrackData)}/{this.name}.json", serverTrackData);
    }

    public ServerTrackData ToServerTrackData()
    {
        var data = new ServerTrackData
        {
            id = TrackDataGUID,
            trackGuid = TrackLayoutGUID,
            lapcount = NumberOfLaps,
            weather = Weather,
            bestSoftTime = bestSoftTime,
            worstSoftTime = worstSoftTime,
            bestHardTime = bestHardTime,
            worstHardTime = worstHardTime,
            bestWetTime = bestWetTime,
            worstWetTime = worstWetTime
        };
        return data;
    }

    public string CountryCode;
    [Tooltip("Will be displayed in the Series selection screen")]
    public string CountryDisplayName;
    public Sprite TrackSprite;
    public Sprite TrackShadowSprite;
    public Sprite TrackTintSprite;
    public Weather Weather;
    [Header("Country")]
    public Sprite CountryFlag;

    [Header("Qualifying lap results")]
    public float bestSoftTime;
    public float worstSoftTime;
    public float bestHardTime;
    public float worstHardTime;
    public float bestWetTime;
    public float worstWetTime;

    /// <summary>
    /// Editor context-menu action that sets DataService's static JSON folder and binder before
    /// running the stats runner for this asset's name. The returned array must hold at least six
    /// values, read as best/worst pairs in soft, hard and wet order.
    /// </summary>
    [ContextMenu("Update Qualifying Times")]
    public void GetQualifyingTimes()
    {
        DataService.JSONFolder = "JSON/";
        DataService.Binder = new QuaroLiaNetStandardDLLBinder();
        var trackStatsRunner = new QualifyingStatsRunner(name, 3);
        trackStatsRunner.Run();
        var times = trackStatsRunner.GetAverageTimes();

        bestSoftTime = times[0];
        worstSoftTime = times[1];
        bestHardTime = times[2];
        worstHardTime = times[3];
        bestWetTime = times[4];
        worstWetTime = times[5];
    }
}
