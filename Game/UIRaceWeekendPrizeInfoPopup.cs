#if RACE_WEEKEND
using UnityEngine;

public class UIRaceWeekendPrizeInfoPopup : ZalnoviaPopupBase<UIRaceWeekendPrizeInfoPopup.Data>
{
    [SerializeField]
    [Header("Prize Info Popup")]
    private UICrateIcon m_crate = null;

    [Header("Cards")]
    [SerializeField]
    private ZalnoviaText m_totalCardsAmount = null;

    [SerializeField]
    private ZalnoviaText m_epicCardsAmount = null;

    [SerializeField]
    private ZalnoviaText m_rareCardsAmount = null;

    [Header("Boosts")]
    [SerializeField]
    private ZalnoviaImage m_boost1Icon = null;

    [SerializeField]
    private ZalnoviaText m_boost1Name = null;

    [SerializeField]
    private ZalnoviaText m_boost1Amount = null;

    [SerializeField]
    private ZalnoviaImage m_boost2Icon = null;

    [SerializeField]
    private ZalnoviaText m_boost2Name = null;

    [SerializeField]
    private ZalnoviaText m_boost2Amount = null;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        RaceWeekendData.Prize prize = data.Prize;

        m_crate.CrateType = Crate.Type.Standard;

        m_totalCardsAmount.text = prize.TotalCards.ToString("N0");
        m_epicCardsAmount.text = prize.EpicCards.ToString("N0");
        m_rareCardsAmount.text = prize.RareCards.ToString("N0");

        var cardManager = Game.CardManager;
        var boost1 = cardManager.GetBoostCard(prize.Boost1Guid);
        var boost2 = cardManager.GetBoostCard(prize.Boost2Guid);

        ShowBoost(boost1, prize.Boost1Count, m_boost1Icon, m_boost1Name, m_boost1Amount);
        ShowBoost(boost2, prize.Boost2Count, m_boost2Icon, m_boost2Name, m_boost2Amount);
    }

    private void ShowBoost(BoostCard boostCard, int count, ZalnoviaImage icon, ZalnoviaText boostName, ZalnoviaText amount)
    {
        icon.sprite = Resources.Load<Sprite>(boostCard.Icon);
        boostName.text = boostCard.LocalisedName;
        amount.text = count.ToString("N0");
    }

    public class Data : ZalnoviaPopupData
    {
        public Data(RaceWeekendData.Prize prize)
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            Prize = prize;
        }

        public RaceWeekendData.Prize Prize { get; protected set; }
    }
}
#endif
