/*
 * Drives a card popup that switches among a details, compare, bio and info view by turning
 * animated UI panels on and off. ShowView records the view being left, stores the new one and
 * hands the panels for that view to ToggleAnimators. ToggleAnimators sets the "On" bool on all
 * five panel animators and lifts the ones being turned on to the top of the sibling order.
 * OnBackButton steps back through the views: details goes to compare, bio goes to details, info
 * goes back to the view shown before it, and compare closes the popup through the base class.
 * RefreshContent runs the base refresh and then the overridable refresh hook.
 */
using UnityEngine;

using TMPro;

public class UICardInfoPopup<T> : ZalnoviaPopupBase<T> where T : UICardInfoPopup.Data
{
    /// <summary>
    /// NONE is the default value of m_currentView, so the first ShowView call for any real view
    /// always passes the check for a changed view.
    /// </summary>
    protected enum EView
    {
        NONE,
        Details,
        Compare,
        Bio,
        Info
    }

    [SerializeField, Header("Comparison Popup")]
    protected GameObject m_cardPrefab;

    [SerializeField]
    protected GameObject[] m_visibleForDrivers;

    [SerializeField]
    protected GameObject[] m_visibleForComponents;

    [SerializeField, Header("Views Animators")]
    protected ZalnoviaAnimatedUI m_animatorCardInfo;

    [SerializeField]
    protected ZalnoviaAnimatedUI m_animatorSingleView;

    [SerializeField]
    protected ZalnoviaAnimatedUI m_animatorCompareView;

    [SerializeField]
    protected ZalnoviaAnimatedUI m_animatorBioView;

    [SerializeField]
    protected ZalnoviaAnimatedUI m_animatorInfoView;

    [SerializeField, Header("Card Info Header")]
    protected ZalnoviaTextPro m_cardName;

    [SerializeField, Multiline]
    protected string m_nameFormat;

    [SerializeField]
    protected ZalnoviaText m_cardLevel;

    [SerializeField]
    protected ZalnoviaText m_cardOwned;

    [SerializeField]
    protected ZalnoviaImage m_cardUpgradeProgress;

    [SerializeField]
    protected ZalnoviaImage m_rarityHeader;

    [SerializeField]
    protected ZalnoviaText m_cardRarityName;

    [SerializeField]
    protected ZalnoviaImage m_driverIcon;

    [SerializeField]
    protected ZalnoviaImage m_componentIcon;

    [SerializeField]
    protected ZalnoviaText m_upgradeTip;

    [SerializeField]
    protected ZalnoviaAnimatedUI m_upgradeBar;

    [SerializeField]
    protected ZalnoviaTextPro m_lockedSeriesMessage;

    [SerializeField]
    protected ZalnoviaTextPro m_foundInSeriesMessage;

    [SerializeField, Header("Single View")]
    protected UIButtonSpawner m_buttonAssign1;

    [SerializeField]
    protected UIButtonSpawner m_buttonAssign2;

    [SerializeField]
    protected UIButtonSpawner m_upgradeButtonEquipped;

    [SerializeField]
    protected UIButtonSpawner m_buttonPurchase;

    [SerializeField, Header("Info View")]
    protected ZalnoviaText m_infoText;

    protected EView m_currentView;

    /// <summary>
    /// The view that was current before the last change. HideInfoView returns to it, so it must not
    /// be overwritten while info is showing.
    /// </summary>
    protected EView m_previousView;


    /// <summary>
    /// Copy of the store-item flag taken when data arrives. ShowUpgradeView clears the flag on
    /// m_data, and this copy lets the back button restore it.
    /// </summary>
    private bool m_isStoreItem;

    protected override void OnDataReceived(T data)
    {
        base.OnDataReceived(data);
        m_isStoreItem = data.m_isStoreItem;
    }

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        refresh();
    }

    protected virtual void refresh()
    {
    }

    public override void OnBackButton()
    {
        switch (m_currentView)
        {
            case EView.Details:
            {
                // Puts the store flag back on the data and redraws before returning to compare, so
                // a store card viewed through the upgrade path is shown as a store card again.
                if (m_isStoreItem)
                {
                    m_data.m_isStoreItem = true;
                    refresh();
                }

                ShowCompareView();
                break;
            }

            case EView.Compare:
            {
                base.OnBackButton();
                break;
            }

            case EView.Bio:
            {
                ShowDetailsView();
                break;
            }

            case EView.Info:
            {
                HideInfoView();
                break;
            }
        }
    }

    public void ShowDetailsView()
    {
        ShowView(EView.Details);
    }

    /// <summary>
    /// For a store item, the flag is cleared before switching to details, and refreshUpgrade
    /// redraws the content as an upgrade rather than a purchase. Any other card only switches view.
    /// </summary>
    public void ShowUpgradeView()
    {
        if (m_data.m_isStoreItem)
        {
            m_data.m_isStoreItem = false;
            ShowView(EView.Details);
            refreshUpgrade();
        }
        else
        {
            ShowView(EView.Details);
        }
    }

    protected virtual void refreshUpgrade()
    {
    }

    public void ShowCompareView()
    {
        // The comparison event is routed before the view changes.
        EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowDriverComparisonView);
        ShowView(EView.Compare);
    }

    public void ShowBioView()
    {
        ShowView(EView.Bio);
    }

    public void ToggleInfoView()
    {
        if (m_currentView == EView.Info)
        {
            HideInfoView();
        }
        else
        {
            ShowInfoView();
        }
    }

    public void ShowInfoView()
    {
        ShowView(EView.Info);
    }

    /// <summary>
    /// If info was the first view shown, the previous view is NONE. NONE matches no case in
    /// ShowView, so the panels stay as they are while the current view becomes NONE.
    /// </summary>
    public void HideInfoView()
    {
        ShowView(m_previousView);
    }

    protected virtual void ShowView(EView view)
    {
        // A repeated request is ignored. For example, calling ShowInfoView while already on Info
        // leaves m_previousView pointing at Details instead of at Info.
        if (view != m_currentView)
        {
            m_previousView = m_currentView;
            m_currentView = view;

            // turn stuff off/on from each view here
            switch (m_currentView)
            {
                case EView.Details:
                {
                    ToggleAnimators(m_animatorCardInfo, m_animatorSingleView);
                    break;
                }

                case EView.Compare:
                {
                    ToggleAnimators(m_animatorCardInfo, m_animatorCompareView);
                    break;
                }

                case EView.Bio:
                {
                    ToggleAnimators(m_animatorCardInfo, m_animatorBioView);
                    break;
                }

                case EView.Info:
                {
                    // Only the info panel is named here, so the card info panel is turned off as
                    // well.
                    ToggleAnimators(m_animatorInfoView);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Takes the panels to show. Every panel not passed in is set to off.
    /// </summary>
    private void ToggleAnimators(params ZalnoviaAnimatedUI[] animators)
    {
        var onList = new System.Collections.Generic.List<ZalnoviaAnimatedUI>(animators);

        var all = new[]
        {
            m_animatorCardInfo,
            m_animatorSingleView,
            m_animatorCompareView,
            m_animatorBioView,
            m_animatorInfoView
        };

        // The fixed order of the all array decides which panel ends up on top, not the order of
        // the arguments. For Details, the card info panel moves to last and then the single view
        // moves after it, so the single view is topmost.
        foreach (var animator in all)
        {
            var activate = onList.Contains(animator);
            // An animator on an inactive GameObject does not run. All panels are therefore kept
            // active, and visibility is left to the "On" transition.
            animator.gameObject.SetActive(true);
            animator.SetBool("On", activate);

            // animators that were toggled to be the visibile one are put above the body Screen graphics
            // so that the ui button positioned over a card can be pressed
            // (if full screen sized elements were stacked we wouldn't be able to click on the upgrade)
            if (activate)
            {
                animator.transform.SetAsLastSibling();
            }
        }
    }
}
