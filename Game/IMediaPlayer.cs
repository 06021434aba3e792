/*
 * Describes the playback calls, state and callbacks a video player implementation provides.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A video player that ZalnoviaMediaPlayer drives.
/// </summary>
public interface IMediaPlayer
{
    bool IsPlaying { get; }
    long LengthInSeconds { get; }
    /// <summary>
    /// The completion, stop and pause callbacks are set-only, one delegate each, while time-change
    /// and error handlers are added and removed in pairs.
    /// </summary>
    Action OnPlaybackComplete { set; }
    Action OnPlaybackStopped { set; }
    Action OnPlaybackPaused { set; }
    GameObject RenderTarget { set; }

    void Play(string path, bool loop, bool muteAudio);
    void Resume();
    void Stop();
    void Pause();
    void SetVolume(float volume);
    void AddTimeChangedEventHandler(UnityAction<long> handler);
    void RemoveTimeChangedEventHandler(UnityAction<long> handler);
    void AddErrorEventHandler(UnityAction handler);
    void RemoveErrorEventHandler(UnityAction handler);
}
