/*
 * Describes one racer shown in the UI, either the local player or another user, as a
 * ScriptableObject asset. For the player asset, Current refreshes the name, flag count and social
 * ID from the session on every read. For other racers, SetUser stores the values and, when a
 * social ID is given, asks Game for a Facebook profile picture asynchronously. UpdateUI copies the
 * name and picture into UI components, falling back to a default sprite while no picture is set.
 */
using System;
using UnityEngine;
using Zalnovia;
using Zalnovia.Core;
using UnityEngine.Serialization;
using TMPro;

[CreateAssetMenu(menuName = "F1/Prototype/Player Profile")]
public class PlayerProfile : ScriptableObject
{
    [SerializeField]
    private bool m_isPlayer;
    [SerializeField]
    private Sprite m_defaultProfilePic;

    private Sprite m_profilePic;
    private UserData m_current = new UserData();
    /// <summary>
    /// Counts SetUser calls so that a picture callback can tell whether it still belongs to the
    /// latest user.
    /// </summary>
    private int m_picRequest;

    public bool IsGettingProfilePic { get; private set; }

    public Sprite ProfilePic
    {
        get
        {
            if (m_profilePic != null)
                return m_profilePic;

            return m_defaultProfilePic;
        }
        set { m_profilePic = value; }
    }

    public bool HasProfilePicture { get { return m_profilePic != null; } }

    public UserData Current
    {
        get
        {
            if (m_isPlayer)
            {
                m_current.FlagCount = Game.SessionState.GetTotalFlags();
                m_current.UserName = Game.SessionState.PlayerName;
                m_current.SocialID = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(ZalnoviaSocial.ESocialProvider.k_eAll);
            }

            return m_current;
        }
    }

    /// <summary>
    /// Uses the whole texture with a centred pivot.
    /// </summary>
    public void SetProfilePicFromTexture(Texture2D texture)
    {
        m_profilePic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
    }

    public void SetUser(string username, int flagCount, string socialID)
    {
        // Clearing the picture first means the default sprite shows until the new user's picture
        // arrives.
        m_profilePic = null;
        IsGettingProfilePic = false;
        var requestId = ++m_picRequest;
        m_current.UserName = username;
        m_current.FlagCount = flagCount;

        if (!string.IsNullOrEmpty(socialID)) 
        {
            m_current.SocialID = socialID;
            IsGettingProfilePic = true;
            // Grab the picture from facebook
            Action<Texture2D> successTexture = texture =>
            {
                // A response for an earlier SetUser call is dropped. For example, if two calls run
                // before the first download ends, the first callback sees id 1 against counter 2
                // and returns without touching the picture or the loading flag.
                if (requestId != m_picRequest)
                    return;

                if (texture == null)
                {
                    Debug.LogWarning("No Facebook profile picture found...");
                }
                else
                {
                    m_profilePic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f));
                }

                IsGettingProfilePic = false;
            };

            ZalnoviaSingleton<Game>.Get.GetFacebookProfilePic(m_current.SocialID, successTexture);
        }
    }

    public void SetUser(string username, int flagCount, long socialID)
    {
        // A social ID of 0 is treated as none, so no picture is requested.
        if (socialID == 0)
        {
            SetUser(username, flagCount, string.Empty);
        }
        else
        {
            SetUser(username, flagCount, socialID.ToString());
        }
    }

    public void SetUser(global::QuaroLia.PlayerMatchmakingData player)
    {
        SetUser(player.Name, player.FlagCount, player.SocialID);
    }

    public void UpdateUI(ZalnoviaText name, ZalnoviaImage picture)
    {
        name.text = Current.UserName;
        picture.sprite = ProfilePic;
    }

    public void UpdateUI(ZalnoviaTextPro name, ZalnoviaImage picture)
    {
        name.text = Current.UserName;
        picture.sprite = ProfilePic;
    }

    /// <summary>
    /// Picks a fake flag count around the player's flags in the current series: the spread is half
    /// that count, or 5 when the count is 0. With 10 flags the integer Range gives 5 to 14. With 0
    /// flags it gives -5 to 4, and clamping at zero makes 0 the result for six of those ten values.
    /// </summary>
    public void FakeRivalFlags()
    {
        var current = Game.SessionState.GetSeriesFlags(Game.SeriesList.CurrentSeriesIndex);
        var diff = current == 0 ? 5 : current / 2;
        var result = UnityEngine.Random.Range(current - diff, current + diff);
        m_current.FlagCount = Mathf.Max(result, 0);
    }
}
