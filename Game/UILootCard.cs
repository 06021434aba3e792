/*
 * Presents one collectible card, either a driver or a component, and drives its animator bools for
 * card type, new, locked, equipped, prize and focus states. SetItem and SetDriver clear earlier
 * state through ResetVisuals, then fill the sprite, progress, rarity, name and series, so flags
 * such as press-to-focus, equipped or sold out must be set after them. A tap either opens the card
 * stats popup or, in press-to-focus mode, first focuses the card; a static reference keeps one
 * card focused at a time. CreateCard replaces a parent's children with a new card instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LocKeys = LocalisationKeys;

public class UILootCard : MonoBehaviour
{
    /// <summary>
    /// Shared by all cards: the card that was last focused. It is unfocused when another card takes
    /// focus.
    /// </summary>
    private static UILootCard FocusedCard = null;

    //Text
    [SerializeField] private ZalnoviaText m_name = null;

    //Display
    [SerializeField] private ZalnoviaImage m_sprite = null;
    [SerializeField] private ZalnoviaImage m_rarityBackground = null;
    [SerializeField] private ZalnoviaTextPro m_series = null;
    [SerializeField] private ZalnoviaAnimatedUI m_animator = null;

    [Header("Equipped Car")]
    [SerializeField] private GameObject m_vehicleObject = null;
    [SerializeField] private ZalnoviaText m_vehicleText = null;

    [Header("Level and Progress")]
    [SerializeField] private ZalnoviaText m_levelLabel = null;
    [SerializeField] private ZalnoviaText m_progressLabel = null;
    [SerializeField] private ZalnoviaImage m_progressSlider = null;

    [Header("Prize")]
    [SerializeField] private ZalnoviaText m_prizeAmount = null;

    //Card
    public bool IsFocused { get; private set; }
    /// <summary>
    /// True for two frames after this card gains focus, then cleared by CheckFocusPress.
    /// </summary>
    public bool IsFocusedThisFrame { get; private set; }
    /// <summary>
    /// Receives the name parts from SetCardName(string[]), so {"A","B"} gives "A B".
    /// </summary>
    [SerializeField, Multiline] private string m_nameFormat = "{0} {1}";
    /// <summary>
    /// With a count of 1500 and comma grouping, DisplayAsPrize shows x1,500.
    /// </summary>
    [SerializeField] private string m_prizeAmountFormat = "x{0}";

    /// <summary>
    /// SetItem and SetDriver each set one of these and clear the other.
    /// </summary>
    private DriverCard m_driver = null;
    private ComponentCard m_component = null;
    private bool m_isStoreItem = false;
    private bool m_isPressToFocus = false;

    private void Start()
    {
        if (m_animator != null)
        {
            // Lets the animator keep its bools while the card is disabled, so state set before
            // deactivation is still there when the card is shown again.
            m_animator.keepAnimatorControllerStateOnDisable = true;
        }
    }

    public void SetEquipped(bool isEquipped)
    {
        m_animator.SetBool("IsEquipped", isEquipped);
    }

    public void SetSoldOut(bool isSoldOut)
    {
        m_animator.SetBool("IsSoldOut", isSoldOut);
    }

    public void PlayEquip()
    {
        m_animator.SetTrigger("Equip");
    }

    private void UpdateAnimatorCardType()
    {
        m_animator.SetBool("IsDriver", m_driver != null);
        m_animator.SetBool("IsComponent", m_component != null);
        // IsStock comes from the component if there is one, else from the driver, else false.
        m_animator.SetBool("IsStock", m_component != null ? m_component.IsStock :
                                      m_driver != null ? m_driver.IsStock :
                                      false );
    }

    private void UpdateNewState()
    {
        // Uses the driver's GUID when a driver is set, otherwise the component's.
        string cardId = m_driver == null ? m_component.GUID : m_driver.GUID;
        bool hasCard = Game.CardManager.DoesOwnCard(cardId);
        bool hasUINotification = Game.CardManager.HasUINotification(cardId);

        // Store item is only new if you do not have one
        // Collection item is only new if you have one and have HasUINotification
        bool isNew = (hasCard && hasUINotification != false && !m_isStoreItem)
                  || (m_isStoreItem && !hasCard);

        m_animator.SetBool("IsNew", isNew);
    }

    public void SetPressToFocus(bool isPressToFocus)
    {
        m_isPressToFocus = isPressToFocus;
    }

    public void SetItem(ComponentCard item, int cardsOwned, int level, bool isStoreItem = false)
    {
        m_driver = null;
        m_component = item;
        m_isStoreItem = isStoreItem;

        // Order matters: ResetVisuals clears every bool and press-to-focus, and the calls after it
        // set the new state.
        ResetVisuals();
        UpdateAnimatorCardType();
        UpdateNewState();
        m_animator.SetBool("IsStoreItem", isStoreItem);

        if (m_component != null)
        {
            UpdateSprite();
            ShowProgress(m_component, cardsOwned, level);
            SetRarityTint(m_component.Rarity, m_component.IsStock);
            SetCardName(m_component.FirstLastNames());
            SetCardSeries(m_component.Series);
        }
    }

    public void SetDriver(DriverCard driver, int cardsOwned, int level, bool isStoreItem = false)
    {
        m_component = null;
        m_driver = driver;
        m_isStoreItem = isStoreItem;
        
        ResetVisuals();
        UpdateAnimatorCardType();
        UpdateNewState();        
        m_animator.SetBool("IsStoreItem", isStoreItem);

        if (m_driver != null)
        {                        
            UpdateSprite();
            ShowProgress(m_driver, cardsOwned, level);
            // Drivers pass IsStarterCard where components pass IsStock, and use a single formatted
            // name instead of name parts.
            SetRarityTint(m_driver.Rarity, m_driver.IsStarterCard);
            SetCardName(m_driver.ShortFirstLongLastName);
            SetCardSeries(m_driver.Series);
        }
    }

    /// <summary>
    /// Marks the card as placed in a car slot. The label is one-based, so carIndex 0 shows 1, and
    /// IsEquipped is set.
    /// </summary>
    public void SetDriverVehicle(int carIndex)
    {
        if (m_vehicleObject != null)
        {            
            m_vehicleObject.SetActive(true);
        }

        if (m_vehicleText != null)
        {
            m_vehicleText.text = (carIndex + 1).ToString();
        }

        m_animator.SetBool("IsEquipped", true);
    }

    private void ResetVisuals()
    {        
        m_sprite.sprite = null;        
        // Press-to-focus is cleared for each new item, so SetPressToFocus must be called after
        // SetItem or SetDriver.
        m_isPressToFocus = false;

        if (m_vehicleObject != null)
        {
            m_vehicleObject.SetActive(false);
        }
        
        m_animator.SetBool("IsLocked", false);
        m_animator.SetBool("IsEquipped", false);
        m_animator.SetBool("IsPrize", false);
        m_animator.SetBool("IsEquippedPressed", false);
        m_animator.SetBool("IsSoldOut", false);
        m_animator.SetBool("IsStock", false);
        m_animator.SetBool("IsNew", false);
        m_animator.SetBool("IsStoreItem", false);
    }

    public void DisplayAsPrize(int count = 1)
    {
        m_animator.SetBool("IsPrize", true);
        m_prizeAmount.text = string.Format(m_prizeAmountFormat, count.ToString("N0"));
    }

    private void ShowProgress(Card card, int cardsOwned, int level)
    {
        // A CardsToUpgrade of 0 marks the card as fully upgraded.
        int cardsRequired = Game.CardManager.GetCard(card.GUID, level).CardsToUpgrade;
        bool isMaxUpgrade = cardsRequired == 0;
        bool isLevelOwned = level > 0;
        bool isReadyToUpgrade = !isMaxUpgrade && cardsOwned >= cardsRequired;

        m_levelLabel.text = level.ToString();

        // Fully upgraded cards show the max text above level 1 and the starter text at level 0 or
        // 1. Other cards show owned/required, so 3 of 5 gives <b>3</b>/5 and a fill of 0.6.
        if (isMaxUpgrade)
        {
            if (level > 1)
            {
                m_progressLabel.text = ZalnoviaText.Localise(LocKeys.POPUP_CARD_MAX);
            }
            else
            {
                m_progressLabel.text = ZalnoviaText.Localise(LocKeys.CARD_RARITY_STARTER);
            }
        }
        else
        {
            m_progressLabel.text = string.Format("<b>{0}</b>/{1}", cardsOwned, cardsRequired);
        }

        m_progressSlider.fillAmount = (float)cardsOwned / (float)cardsRequired;
        // Level 0 means the card is not owned, so it shows as locked. Being ready to upgrade needs
        // owned to be at least required, so 5 of 5 is ready.
        m_animator.SetBool("IsLocked", !isLevelOwned);
        m_animator.SetBool("IsReadyToUpgrade", isReadyToUpgrade);
    }

    private void UpdateSprite()
    {
        if (m_driver != null)
        {
            // Driver icons load from resources by path; component images come from the palette by
            // type and series.
            m_sprite.sprite = ResourceManager.LoadResource<Sprite>(m_driver.Icon);
        }

        if (m_component != null)
        {
            m_sprite.sprite = Game.Palette.ComponentImage(m_component.ComponentType, m_component.Series);
        }
    }    

    private void SetRarityTint(Rarity rarity, bool isStarter)
    {
        m_rarityBackground.sprite = Game.Palette.CardRarityImage(rarity);
    }

    public void SetCardName()
    {
        m_name.text = string.Empty;
    }

    public void SetCardName(string name)
    {
        m_name.text = name;
    }

    public void SetCardName(string[] names)
    {
        m_name.text = string.Format(m_nameFormat, names);
    }

    public void SetCardSeries(int series)
    {
        if (m_series != null)
        {
            // The series is shown with group separators and no decimals.
            m_series.text = string.Format("{0:N0}", series);
        }
    }

    public void Unfocus()
    {
        IsFocused = false;
        m_animator.SetBool("IsEquippedPressed", false);
    }

    public void TapInventoryItem()
    {
        // A card that holds both a driver and a component is logged and ignored.
        if (m_component != null && m_driver != null)
        {
            Debug.LogError("[UILootCard] - Card has had a driver AND a component set, it should only have one");
            return;
        }

        // In press-to-focus mode the first tap focuses the card and a second tap opens the popup;
        // otherwise the popup opens at once.
        if (m_isPressToFocus)
        {
            StartCoroutine(CheckFocusPress());
        }
        else
        {
            ShowCardPopup();
        }

        if (m_component != null)
        {
            Game.CardManager.SetPlayerViewed(m_component.GUID);
        }
        else
        {
            Game.CardManager.SetPlayerViewed(m_driver.GUID);
        }
    }

    private IEnumerator CheckFocusPress()
    {
        // A tap on the card that is already focused opens its popup instead.
        if (IsFocused)
        {
            // Goto popup if we're already focused
            ShowCardPopup();
            Unfocus();
            yield break;
        }

        // Only allow one of these to be focused at once
        if (FocusedCard != null)
        {
            FocusedCard.Unfocus();
        }

        IsFocused = true;
        IsFocusedThisFrame = true;
        m_animator.SetBool("IsEquippedPressed", true);
        FocusedCard = this;

        // Waits two frames before clearing IsFocusedThisFrame, so code that reads it in the same
        // or the next frame sees the new focus.
        yield return null;
        yield return null;

        IsFocusedThisFrame = false;
    }

    public void ShowCardPopup(bool isStoreItem = false)
    {
        UICardStatsPopup.Data data = new UICardStatsPopup.Data(LocKeys.None, LocKeys.None);

        if (m_component != null)
        {
            data.SetCard(m_component.GUID);
        }

        if (m_driver != null)
        {
            data.SetCard(m_driver.GUID);
        }

        // The store flags come from the parameter, not from m_isStoreItem; TapInventoryItem passes
        // no argument, so they are false there.
        data.m_isStoreItem = isStoreItem;
        data.m_isStoreItemSaved = isStoreItem;

        // A button sound is routed through the global event router before the popup opens.
        EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.DefaultButtonPress);
        ZalnoviaScreenManager.OpenPopup(PopupNames.CardStatsPopup, data);

        Unfocus();
    }

    public static UILootCard CreateCard(GameObject prefab, Transform parent)
    {
        // Destroy takes effect at the end of the frame, so the old children still exist while the
        // new card is added.
        int j, count = parent.childCount;
        for (j = 0; j < count; ++j)
        {
            Destroy(parent.GetChild(j).gameObject);
        }

        UILootCard card = Instantiate(prefab, parent).GetComponent<UILootCard>();

        RectTransform rectTransform = card.GetComponent<RectTransform>();
        // The new card is centred on its anchors, and its z position is set to zero.
        rectTransform.anchoredPosition = Vector2.zero;
        card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, 0);

        return card;
    }
}
