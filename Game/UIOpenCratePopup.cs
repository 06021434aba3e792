using UnityEngine;

/// <summary>
/// Shows what an opened crate gave, one reward per tap: currencies and boosts as amounts, car parts
/// and drivers as cards. After the last one it closes and raises CrateRewardsAnimationFinished.
/// </summary>
public class UIOpenCratePopup : ZalnoviaPopupBase<UIOpenCratePopup.Data>
{
    #region Data

    public class Data : ZalnoviaPopupData
    {
        /// <summary>
        /// crate may be null when the content does not hold it; source names where the crate came
        /// from (store, slot, ad...).
        /// </summary>
        public Data(Crate crate, RewardData[] rewards, string source) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            Crate = crate;
            Rewards = rewards ?? new RewardData[0];
            Source = source;
        }

        public Crate Crate { get; protected set; }
        public RewardData[] Rewards { get; protected set; }
        public string Source { get; protected set; }
    }

    #endregion

    #region Property Bindings

    [Header("Open Crate Popup")]
    [SerializeField] UICrateIcon m_crateIcon = null;
    [SerializeField] ZalnoviaText m_crateName = null;
    [SerializeField] ZalnoviaText m_rewardsLeft = null;

    [Header("Rewards")]
    [SerializeField] GameObject m_cardPrefab = null;
    [SerializeField] Transform m_cardAnchor = null;
    [SerializeField] GameObject m_amountReward = null;
    [SerializeField] ZalnoviaImage m_amountIcon = null;
    [SerializeField] ZalnoviaText m_amount = null;

    #endregion

    int m_rewardIndex;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        m_crateIcon.CrateType = data.Crate != null ? data.Crate.CrateType : Crate.Type.None;
        m_crateName.text = data.Crate != null ? data.Crate.LocalisedName : string.Empty;

        m_rewardIndex = -1;
        ShowNextReward();
    }

    /// <summary>
    /// Tap: the next reward, or the end.
    /// </summary>
    public void ShowNextReward()
    {
        m_rewardIndex++;

        if (m_rewardIndex >= m_data.Rewards.Length)
        {
            Close();
            EventRouter.Global.RouteEvent(MultiplayerEventCode.CrateRewardsAnimationFinished);
            return;
        }

        m_rewardsLeft.text = (m_data.Rewards.Length - m_rewardIndex - 1).ToString();

        var reward = m_data.Rewards[m_rewardIndex];
        var cardManager = Game.CardManager;
        var isCard = reward.RewardType == RewardData.Type.CarPart || reward.RewardType == RewardData.Type.Driver;

        m_cardAnchor.gameObject.SetActive(isCard);
        m_amountReward.SetActive(!isCard);

        if (isCard)
        {
            // The card is shown at the level the player has, with the copies now held.
            var card = UILootCard.CreateCard(m_cardPrefab, m_cardAnchor);
            var level = cardManager.GetCardRecordLevel(reward.ItemGuid);
            var owned = cardManager.GetCardRecordAmount(reward.ItemGuid);

            if (reward.RewardType == RewardData.Type.Driver)
            {
                card.SetDriver(cardManager.GetPlayerCard<DriverCard>(reward.ItemGuid), owned, level);
            }
            else
            {
                card.SetItem(cardManager.GetPlayerCard<ComponentCard>(reward.ItemGuid), owned, level);
            }

            card.DisplayAsPrize(reward.Amount);
            return;
        }

        switch (reward.RewardType)
        {
            case RewardData.Type.SoftCurrency:
                m_amountIcon.sprite = Game.Palette.SoftCurrencyImage;
                break;
            case RewardData.Type.HardCurrency:
                m_amountIcon.sprite = Game.Palette.PremiumCurrencyImage;
                break;
            case RewardData.Type.Boost:
                m_amountIcon.sprite = ResourceManager.LoadResource<Sprite>(cardManager.GetBoostCard(reward.ItemGuid).Icon);
                break;
        }

        m_amount.text = reward.Amount.ToString("N0");
    }
}
