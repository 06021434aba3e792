using System;
using System.Diagnostics;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

/// <summary>
/// Stands in for the race while a match is being found: pumps the connection until the server
/// sends RaceReady, or gives up after TimeoutSeconds.
/// </summary>
public class MatchmakingAwaiter : IClientNetworkReceiver
{
    public enum MatchmakingState
    {
        InProgress,
        Found,
        Failed
    }

    public const float TimeoutSeconds = 30f;

    public MatchmakingState m_state = MatchmakingState.InProgress;

    private readonly Stopwatch m_timer = Stopwatch.StartNew();
    private INetworkingClient m_networking;
    private RaceReady m_raceReady;

    public void SetNetworkingClient(INetworkingClient networking)
    {
        m_networking = networking;
    }

    /// <summary>
    /// Messages before RaceReady mean nothing yet and are dropped.
    /// </summary>
    public void HandleNetworkMessage(UDPMessageBase message)
    {
        RaceReady raceReady = message as RaceReady;
        if (raceReady != null)
        {
            lock (this)
            {
                m_raceReady = raceReady;
            }
        }
    }

    /// <summary>
    /// Called once a frame while matchmaking; once the match is found the connection is left for
    /// the race to pump.
    /// </summary>
    public void Update()
    {
        if (m_state != MatchmakingState.InProgress)
        {
            return;
        }

        if (m_networking != null)
        {
            m_networking.Update();
        }

        lock (this)
        {
            if (m_raceReady != null)
            {
                m_state = MatchmakingState.Found;
                return;
            }
        }

        if (m_timer.Elapsed.TotalSeconds > TimeoutSeconds)
        {
            if (m_networking != null)
            {
                m_networking.AddLog("Matchmaking timed out waiting for RaceReady");
            }
            m_state = MatchmakingState.Failed;
        }
    }

    public RaceReady GetRaceReady()
    {
        if (m_raceReady == null)
        {
            throw new InvalidOperationException("Matchmaking found no race");
        }
        return m_raceReady;
    }
}
