/*
 * Forwards playback, volume and event subscriptions to an IMediaPlayer, and silently skips each
 * forwarded method call while that player is unset. Play first puts bufferImage on the render
 * target's RawImage, when there is one, then hands the target, path and flags to the player. The
 * three callback properties are write-only and pass their value straight to the player. Pointer
 * clicks on this object raise OnPlaybackRegionClicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ZalnoviaMediaPlayer : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Object given to the player as its RenderTarget on every Play; its RawImage, if present,
    /// receives bufferImage first.
    /// </summary>
    [SerializeField] private GameObject renderTarget = null;
    [SerializeField] private Texture2D bufferImage = null;

    private IMediaPlayer mediaPlayer;

    /// <summary>
    /// Raised from OnPointerClick; when nothing is assigned, clicks do nothing.
    /// </summary>
    public Action OnPlaybackRegionClicked;

    void Awake()
    {
    }

    public bool IsPlaying { get { return mediaPlayer.IsPlaying; } }
    public long LengthInSeconds { get { return mediaPlayer.LengthInSeconds; } }

    /// <summary>
    /// Each setter assigns to the player's member with = rather than +=, so one value is passed per
    /// call.
    /// </summary>
    public Action OnPlaybackComplete { set { mediaPlayer.OnPlaybackComplete = value; } }
    public Action OnPlaybackStopped { set { mediaPlayer.OnPlaybackStopped = value; } }
    public Action OnPlaybackPaused { set { mediaPlayer.OnPlaybackPaused = value; } }

    public void Play(string path, bool loop = false, bool muteAudio = false)
    {
        // Play does nothing unless both the render target and the player are set.
        if (renderTarget != null && mediaPlayer != null)
        {
            var img = renderTarget.GetComponent<RawImage>();

            // A target without a RawImage is still handed to the player below; only the texture
            // swap is skipped.
            if (img != null)
            {
                img.texture = bufferImage;
            }

            mediaPlayer.RenderTarget = renderTarget;
            mediaPlayer.Play(path, loop, muteAudio);
        }
    }

    public void Resume()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Resume();
        }
    }

    public void Stop()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Stop();
        }
    }

    public void Pause()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Pause();
        }
    }

    /// <summary>
    /// The value is passed through unchanged, with no clamping here.
    /// </summary>
    public void SetVolume(float value_01)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.SetVolume(value_01);
        }
    }

    public void AddTimeChangedEventHandler(UnityAction<long> handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.AddTimeChangedEventHandler(handler);
        }
    }

    public void RemoveTimeChangedEventHandler(UnityAction<long> handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.RemoveTimeChangedEventHandler(handler);
        }
    }

    public void AddErrorEventHandler(UnityAction handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.AddErrorEventHandler(handler);
        }
    }

    public void RemoveErrorEventHandler(UnityAction handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.RemoveErrorEventHandler(handler);
        }
    }

    /// <summary>
    /// Unity's EventSystem calls this for clicks on this object; the null check lets it run with no
    /// listener.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnPlaybackRegionClicked != null) OnPlaybackRegionClicked();
    }
}
