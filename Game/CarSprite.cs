/*
 * Drives a car's on-track marker. It tints the sprite from the team colour, keeps the canvas sort
 * order in step with rank and status, and sets show, crash and ping states on the canvas animator.
 * SetCar must run before the marker is used: it resets scale and rank rotation, hides the sprites
 * and subscribes the instance to a static event, so ShowAll reaches every marker that has been set
 * up. Each frame, LateUpdate reorders the canvas; in hotlap setup or qualifying it also writes the
 * rank text, rotation and scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ClientCar))]
public partial class CarSprite : MonoBehaviour
{
    [SerializeField] protected ZalnoviaImage m_raceSprite;
    [SerializeField] protected ZalnoviaImage m_playerRivalHighlight;
    [SerializeField] protected ZalnoviaImage m_selectedHighlight;
    [SerializeField] protected ZalnoviaTextPro m_rankText;
    private ClientCar m_clientCar;
    private float m_scale;
    private Canvas m_canvas;
    private ZalnoviaAnimatedUI m_animator;
    private const float k_playerRivalScale = 1f;
    private const float k_nonPlayerRivalDarken = 0.7f;
    public bool isVisible => m_raceSprite.enabled;
    /// <summary>
    /// Shared by all instances; the four-argument ShowSprites overload is the one subscribed to it.
    /// </summary>
    private static Action<bool, float, float, bool> onToggleAll;

    private void Awake()
    {
        m_canvas = this.GetComponentInChildren<Canvas>(true);
        m_animator = m_canvas.GetComponent<ZalnoviaAnimatedUI>();
    }

    public void SetCar(ClientCar clientCar)
    {
        m_clientCar = clientCar;
        m_rankRotation = new Vector3(90f, 0f, 0f);
        m_scale = 0f;
        ShowSprites(false, false);
        setSpriteColor();
        // Removing before adding keeps a single subscription even if SetCar is called more than
        // once on the same marker.
        CarSprite.onToggleAll -= ShowSprites;
        CarSprite.onToggleAll += ShowSprites;
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the static event from calling back into a destroyed marker.
        CarSprite.onToggleAll -= ShowSprites;
    }

    public void ShowSprites(bool show, bool instant)
    {
        // The safety car's marker stays hidden while the race reports it off track, whatever the
        // caller asked for.
        if (m_clientCar != null && Game.Race != null && m_clientCar.IsSafetyCar && !Game.Race.IsSafetyCarOnTrack)
        {
            show = false;
        }
        bool crashed = m_clientCar.Crashed;
        if (m_playerRivalHighlight != null)
        {
            m_playerRivalHighlight.enabled = !crashed && m_clientCar.IsPlayerOrRival;
        }
        if (m_animator != null)
        {
            m_animator.SetBool("Show", show);
            if (instant)
            {
                m_animator.SetTrigger("Instant");
            }
            // A pending Ping is cleared on hide so it does not play when the marker is shown
            // again.
            if (!show)
            {
                m_animator.ResetTrigger("Ping");
            }
            m_animator.SetBool("Crashed", crashed);
        }
    }

    public void ShowSprites(bool show, float yaw, float scale, bool instant)
    {
        ShowSprites(show, instant);
        // The yaw is negated onto the z angle, which LateUpdate applies to the canvas.
        m_rankRotation.z = -yaw;
        m_scale = scale;
    }

    public void Ping(bool doublePing)
    {
        if (m_animator != null)
        {
            m_animator.SetTrigger(!doublePing ? "Ping" : "PingDouble");
        }
    }

    public void LateUpdate()
    {
        setSpriteOrder();
        if (Game.RaceMode == QuaroLia.RaceMode.HotlapSetup || Game.RaceMode == QuaroLia.RaceMode.Qualifying)
        {
            if (m_rankText != null)
            {
                m_rankText.text = m_clientCar.RaceRank.ToString("N0");
            }
            if (m_canvas != null)
            {
                m_canvas.transform.eulerAngles = m_rankRotation;
                float scale = !m_clientCar.IsPlayerOrRival ? m_scale : m_scale * k_playerRivalScale;
                m_canvas.transform.localScale = Vector3.one * scale;
            }
        }
    }

    private void setSpriteOrder()
    {
        if (Game.RaceMode == QuaroLia.RaceMode.None)
        {
            return;
        }
        int numCars = Game.Race.Track.NumCars;
        // Better ranks sort higher. With 10 cars, rank 1 gives 18 and rank 10 gives 0. Crashed
        // cars then gain 40, the local player 30 and rivals 20, so a local player at rank 1
        // reaches 48 and a canvas order of 49.
        int order = (numCars - m_clientCar.RaceRank) * 2;
        if (m_clientCar.Crashed)
        {
            order += numCars * 4;
        }
        else if (m_clientCar.IsLocalPlayer)
        {
            order += numCars * 3;
        }
        else if (m_clientCar.IsRival)
        {
            order += numCars * 2;
        }
        if (m_canvas != null)
        {
            m_canvas.sortingOrder = order + 1;
        }
    }

    private void setSpriteColor()
    {
        if (m_clientCar != null)
        {
            // Cars that are neither player, rival nor safety car are dimmed to 70%; the next line
            // restores full alpha.
            Color color = Color.white * ((!m_clientCar.IsPlayerOrRival && !m_clientCar.IsSafetyCar) ? k_nonPlayerRivalDarken : k_playerRivalScale);
            color.a = k_playerRivalScale;
            if (m_raceSprite != null)
            {
                m_raceSprite.color = Game.Palette.TeamColor(m_clientCar) * color;
            }
            if (m_rankText != null)
            {
                // The text is black on a light sprite (grayscale above 0.6) and white otherwise,
                // for contrast.
                if (m_raceSprite.color.grayscale > 0.6f)
                {
                    m_rankText.color = Color.black * color;
                }
                else
                {
                    m_rankText.color = Color.white * color;
                }
            }
        } 
    }

    public static void ShowAll(bool show, float yaw, float scale, bool instant)
    {
        // The event is null until some marker has called SetCar.
        if (onToggleAll != null)
        {
            onToggleAll(show, yaw, scale, instant);
        }
    }
}
