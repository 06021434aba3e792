/*
 * Shows a debug overlay for a race: text about the matchmaking session, tick smoothing and the
 * watched car, plus on-screen lines and labels for that car's racing line, the track centre line
 * and the cars it is slowing for, trying to overtake or blocking. FixedUpdate does the work: it
 * refreshes the text and picks the watched car. Only when FakeServer.Race exists does it read the
 * matching ServerCar, draw the lines and refill otherCars, which OnGUI then turns into labels.
 * Public button methods step through cars by race rank and set the local simulation speed. Every
 * line renderer is placed on the car's screen position, so its points are offsets from the car.
 */
using QuaroLia;
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngineNetStandard;

public class UIRaceDebugOverlay : ZalnoviaScreenBase
{
    /// <summary>
    /// Relation of another car to the watched car; it chooses which line renderer and label colour
    /// are used for that car.
    /// </summary>
    private enum CarDebugFlag
    {
        Blocking,
        Blocked,
        Slowing
    }

    [SerializeField]
    private ZalnoviaText m_sessionInfo;

    [SerializeField]
    private ZalnoviaText m_carInfo;

    [SerializeField]
    private UILineRenderer m_trackLineRenderer;

    [SerializeField]
    private UILineRenderer m_racingLineRenderer;

    [SerializeField]
    private UILineRenderer m_blockedLineRenderer;

    [SerializeField]
    private UILineRenderer m_blockingLineRenderer;

    [SerializeField]
    private UILineRenderer m_slowLineRenderer;

    [SerializeField]
    private ZalnoviaButton[] m_speedControls;

    private ClientCar m_car;

    private ServerCar m_servercar;

    /// <summary>
    /// Pairs of CarIndex and relation, rebuilt by updateBlockingSlowingCars; it holds at most three
    /// entries, and one car may appear more than once with different flags.
    /// </summary>
    private List<KeyValuePair<int, CarDebugFlag>> otherCars = new List<KeyValuePair<int, CarDebugFlag>>();

    private void OnEnable()
    {
        // A driver switch raised elsewhere makes the overlay follow the newly selected car.
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnSelectDriver, MultiplayerEventCode.SwitchDriver));
    }

    private void OnDisable()
    {
        // Each subscription is ended before the list is cleared, so OnEnable can add a fresh one
        // without piling up handlers.
        foreach (RouterSubscription subscription in m_eventSubscriptions)
        {
            subscription.Dispose();
        }
        m_eventSubscriptions.Clear();
    }

    private void OnSelectDriver(Enum enumvalue, object parameter)
    {
        m_car = RaceManager.GetSelectedCar();
    }

    /// <summary>
    /// Moves to the car one race rank higher (a smaller rank number) and tells the camera to follow
    /// it; from rank 1 it wraps to NumCars - 1, so with 10 cars rank 1 goes to rank 9.
    /// </summary>
    public void NextCar()
    {
        // Picking the selected car here covers a press that comes before FixedUpdate or a driver
        // switch has set m_car.
        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        int rank = m_car.RaceRank - 1;
        if (rank <= 0)
        {
            rank = Game.Race.Cars.NumCars - 1;
        }

        m_car = Game.Race.Cars.GetCarAtRaceRank(rank);
        RaceManager.CameraController.OnSwitchDrivers(m_car);
    }

    /// <summary>
    /// Moves one rank lower; a rank of NumCars or more wraps to 1, so with 10 cars rank 9 goes to
    /// rank 1, and ranks 1 through NumCars - 1 form the cycle shared with NextCar.
    /// </summary>
    public void PrevCar()
    {
        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        int rank = m_car.RaceRank + 1;
        if (rank >= Game.Race.Cars.NumCars)
        {
            rank = 1;
        }

        m_car = Game.Race.Cars.GetCarAtRaceRank(rank);
        RaceManager.CameraController.OnSwitchDrivers(m_car);
    }

    /// <summary>
    /// Speed is set to 1 for the single UpdateTick and back to 0 afterwards, so repeated presses
    /// step a paused race one tick at a time.
    /// </summary>
    public void AdvanceOneTick()
    {
        FakeServer.Race.SetSpeed(1.0f);
        FakeServer.MatchRunner.UpdateTick();
        FakeServer.Race.SetSpeed(0.0f);
    }

    public void Pause()
    {
        FakeServer.Race.SetSpeed(0.0f);
    }

    public void CycleSmoothingMode()
    {
        Game.Race.NextSmoothingMethod();
    }

    /// <summary>
    /// Quarter speed; Play, FastFwd and Pause set 1, 2 and 0 on the same FakeServer race.
    /// </summary>
    public void SlowMo()
    {
        FakeServer.Race.SetSpeed(0.25f);
    }

    public void Play()
    {
        FakeServer.Race.SetSpeed(1.0f);
    }

    public void FastFwd()
    {
        FakeServer.Race.SetSpeed(2.0f);
    }


    private void FixedUpdate()
    {
        SessionInfo sessionInfo = Game.MatchMaking.GetSessionInfo();
        if (sessionInfo != null)
        {
            m_sessionInfo.text = string.Format("Player {0} in Session {1}", sessionInfo.playerId, sessionInfo.sessionID);
            // DebugInfoToString receives the current Unix epoch time in milliseconds, taken from
            // UTC now.
            m_sessionInfo.text += sessionInfo.DebugInfoToString((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
            m_sessionInfo.text += "\nRTT: " + sessionInfo.debugStats.runningExponentialRTT;
        }
        else if (Game.FTUE.IsFTUEInPracticeRace)
        {
            m_sessionInfo.text = "FTUE Practice Race";
        }
        else if (Game.FTUE.IsOnEasyRace)
        {
            m_sessionInfo.text = "Easy Race";
        }
        else
        {
            m_sessionInfo.text = "Local Debug Race";
        }
        if (Game.Race != null)
        {
            m_sessionInfo.text += "\n" + Game.Race.TickSmoother.DebugString;
        }

        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        // Server-side car state can only be read when a FakeServer race exists, so the debug lines
        // and speed buttons are shown only in that case.
        bool isOfflineRace = FakeServer.Race != null;
        m_blockedLineRenderer.enabled = isOfflineRace;
        m_blockingLineRenderer.enabled = isOfflineRace;
        m_racingLineRenderer.enabled = isOfflineRace;
        m_trackLineRenderer.enabled = isOfflineRace;
        m_slowLineRenderer.enabled = isOfflineRace;

        foreach (ZalnoviaButton speedControlButton in m_speedControls)
        {
            speedControlButton.gameObject.SetActive(isOfflineRace);
        }

        if (isOfflineRace)
        {
            // Server and client cars share CarIndex, which links the displayed car to its
            // simulated state.
            m_servercar = FakeServer.Race.Cars.GetCar(m_car.CarIndex);

            string raceStatus;
            if (m_servercar.OnStartingStraight)
            {
                raceStatus = "On Starting Straight";
            }
            else
            {
                // For example, a car on a straight with Congestion 3 gives "Straight (Cars: 3
                // Busy)"; with Congestion 0 or 1 there is no suffix.
                raceStatus = string.Format("{0} (Cars: {1}{2})",
                    m_servercar.OnStraight ? "Straight" : "Corner",
                    m_servercar.Congestion, m_servercar.Congestion <= 1 ? string.Empty : " Busy");
            }

            m_carInfo.text = string.Format("{0}\n{1}\nHealth: {2}\nDriving Mode: {3}\n{4}\nLine Deviance: {5}",
                m_car.RaceRankString, m_car.ToString(), m_servercar.Health, m_car.DrivingStyle, raceStatus, 
                m_servercar.LineDeviationAIDebug);

            // The pairing lines use otherCars as filled by the previous FixedUpdate, because
            // updateBlockingSlowingCars runs after drawing; the OnGUI labels see the refreshed
            // list.
            DrawRacingLine();
            DrawBlockingSlowingLines();
            updateBlockingSlowingCars();
        }
        else
        {
            // Without server-side data, health, race status and line deviance are left out.
            m_carInfo.text = string.Format("{0}\n{1}\nDriving Mode: {2}", m_car.RaceRankString, m_car.ToString(), m_car.DrivingStyle);
        }

        // Called in both branches, but it returns at once when there is no FakeServer race.
        DrawTrackLine();
    }

    private void OnGUI()
    {
        DrawSlowingBlockingLabels();
    }

    /// <summary>
    /// Rebuilds otherCars from the server car's current targets in a fixed order: slowing,
    /// overtaking (Blocked), then blocking. A null server car leaves the list empty, so nothing is
    /// drawn or labelled.
    /// </summary>
    private void updateBlockingSlowingCars()
    {
        otherCars.Clear();
        if (m_servercar == null)
        {
            return;
        }

        if (m_servercar.m_slowDownForCar != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_slowDownForCar.CarIndex, CarDebugFlag.Slowing));
        }

        if (m_servercar.m_carToOvertake != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_carToOvertake.CarIndex, CarDebugFlag.Blocked));
        }

        if (m_servercar.m_carToBlock != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_carToBlock.CarIndex, CarDebugFlag.Blocking));
        }
    }

    /// <summary>
    /// Point 0 is the renderer's origin, which centreLineRendererOnCar puts on the car; each
    /// following point is a racing-line coordinate converted by worldToLinePoint.
    /// </summary>
    private void DrawRacingLine()
    {
        if(FakeServer.Race == null)
        {
            return;
        }

        TrackLayout trackLayout = FakeServer.Race.TrackLayout;

        centreLineRendererOnCar(m_racingLineRenderer);

        // The array is sized as one origin point plus one point per racing-line distance, and it
        // is reallocated only when that size differs, so the same buffer is reused every tick.
        if (m_racingLineRenderer.Points.Length != ServerCarController.RACING_LINE_DISTANCES.Length + 1)
        {
            m_racingLineRenderer.Points = new Vector2[ServerCarController.RACING_LINE_DISTANCES.Length + 1];
        }

        m_racingLineRenderer.Points[0] = default(Vector2);
        HVector3[] pos = m_servercar.GetRacingLineCoordinates();
        for (int i = 0; i < pos.Length; ++i)
        {
            m_racingLineRenderer.Points[i + 1] = worldToLinePoint(
                m_racingLineRenderer, pos[i].Convert());
        }
        // SetAllDirty asks the UI to rebuild the renderer's graphic, so the points written into
        // the existing array appear on screen.
        m_racingLineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Traces the main track loop with one point per main-loop span, taken from each span's
    /// LinePosition.
    /// </summary>
    private void DrawTrackLine()
    {
        if (FakeServer.Race == null)
        {
            return;
        }

        TrackLayout trackLayout = FakeServer.Race.TrackLayout;

        centreLineRendererOnCar(m_trackLineRenderer);

        if (m_trackLineRenderer.Points.Length != trackLayout.NumMainLoopSpans)
        {
            m_trackLineRenderer.Points = new Vector2[trackLayout.NumMainLoopSpans];
        }
        for (int distIndex = 0; distIndex < trackLayout.NumMainLoopSpans; ++distIndex)
        {
            Span span = trackLayout.GetSpan(distIndex);

            Vector3 pos = span.LinePosition.Convert();

            m_trackLineRenderer.Points[distIndex] = worldToLinePoint(m_trackLineRenderer , pos);
        }
        m_trackLineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Maps a world position into the given renderer's local space. The height is set to the car's
    /// so the line lies on the car's plane. The point is projected into the main camera's viewport,
    /// given a fixed depth of 100 for the UI camera, and converted back through that camera. A
    /// point behind the main camera keeps its negative depth instead.
    /// </summary>
    private Vector3 worldToLinePoint(UILineRenderer lineRenderer, Vector3 pos)
    {
        Vector3 carPosition = m_car.transform.position;
        pos.y = carPosition.y;
        Vector3 screenPoint = Camera.main.WorldToViewportPoint(pos);
        if (screenPoint.z > 0)
        {
            screenPoint.z = 100.0f;
        }
        pos = UICameraController.Camera.ViewportToWorldPoint(screenPoint);
        return lineRenderer.transform.InverseTransformPoint(pos);
    }

    /// <summary>
    /// Moves the renderer to where the car appears on screen, at the same depth of 100 used by
    /// worldToLinePoint, so the renderer's local coordinates are offsets from the car.
    /// </summary>
    private void centreLineRendererOnCar(UILineRenderer lineRenderer)
    {
        Vector3 carScreenPos = m_car.transform.position;
        Vector3 screenPoint = Camera.main.WorldToViewportPoint(carScreenPos);
        screenPoint.z = 100.0f;
        carScreenPos = UICameraController.Camera.ViewportToWorldPoint(screenPoint);
        lineRenderer.transform.position = carScreenPos;
    }

    /// <summary>
    /// Each otherCars entry adds two points, the watched car and then the other car, to the
    /// renderer for its flag; with an empty list, all three renderers get empty point arrays.
    /// </summary>
    private void DrawBlockingSlowingLines()
    {
        var blockingPoints = new List<Vector2>();
        var blockedPoints = new List<Vector2>();
        var slowingPoints = new List<Vector2>();
        foreach (var otherCNIAndFlag in otherCars)
        {
            ClientCar otherCar = Game.Race.Cars.GetCar(otherCNIAndFlag.Key);
            switch (otherCNIAndFlag.Value)
            {
                case CarDebugFlag.Blocking:
                    blockingPoints.Add(worldToLinePoint(m_blockingLineRenderer, m_car.transform.position));
                    blockingPoints.Add(worldToLinePoint(m_blockingLineRenderer, otherCar.transform.position));
                    break;
                case CarDebugFlag.Blocked:
                    blockedPoints.Add(worldToLinePoint(m_blockedLineRenderer, m_car.transform.position));
                    blockedPoints.Add(worldToLinePoint(m_blockedLineRenderer, otherCar.transform.position));
                    break;
                case CarDebugFlag.Slowing:
                    slowingPoints.Add(worldToLinePoint(m_slowLineRenderer, m_car.transform.position));
                    slowingPoints.Add(worldToLinePoint(m_slowLineRenderer, otherCar.transform.position));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        centreLineRendererOnCar(m_blockedLineRenderer);
        centreLineRendererOnCar(m_blockingLineRenderer);
        centreLineRendererOnCar(m_slowLineRenderer);
        m_blockedLineRenderer.Points = blockedPoints.ToArray();
        m_blockingLineRenderer.Points = blockingPoints.ToArray();
        m_slowLineRenderer.Points = slowingPoints.ToArray();
        m_blockedLineRenderer.SetAllDirty();
        m_blockingLineRenderer.SetAllDirty();
        m_slowLineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Draws a word above each car in otherCars: a green BLOCK, a red BLOCKED, or an empty white
    /// label for slowing. The style is built anew on each OnGUI call.
    /// </summary>
    private void DrawSlowingBlockingLabels()
    {
        var centredStyle = new GUIStyle()
        { fontSize = 32, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
        foreach (var otherCNIAndFlag in otherCars)
        {
            ClientCar otherCar = Game.Race.Cars.GetCar(otherCNIAndFlag.Key);

            Vector3 otherCarScreenPos = Camera.main.WorldToScreenPoint(otherCar.transform.position);

            const float size = 30.0f;
            // WorldToScreenPoint counts y from the bottom while GUI counts from the top, hence
            // Screen.height minus y. The 60 by 60 box is centred horizontally on the car and ends
            // at its point: a car at (500, 200) on a 1080-high screen gives Rect(470, 820, 60,
            // 60).
            Rect labelRect =
                new Rect(otherCarScreenPos.x - size,
                Screen.height - otherCarScreenPos.y - size * 2,
                size * 2, size * 2);

            switch (otherCNIAndFlag.Value)
            {
                case CarDebugFlag.Blocking:
                    {
                        centredStyle.normal.textColor = Color.green;
                        GUI.Label(labelRect, "BLOCK", centredStyle);
                    }
                    break;
                case CarDebugFlag.Blocked:
                    {
                        centredStyle.normal.textColor = Color.red;
                        GUI.Label(labelRect, "BLOCKED", centredStyle);
                    }
                    break;
                case CarDebugFlag.Slowing:
                    {
                        centredStyle.normal.textColor = Color.white;
                        GUI.Label(labelRect, "", centredStyle);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
