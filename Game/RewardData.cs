/*
 * Describes one reward as a type, item GUID, amount and display icon. It is built either from a
 * server response or from explicit values, and is read-only afterwards.
 */
using System;

public class RewardData
{
    /// <summary>
    /// Explicit values let integers from the server cast straight to a type.
    /// </summary>
    public enum Type
    {
        None = -1,
        SoftCurrency = 0,
        HardCurrency = 1,
        Boost = 2,
        Driver = 3,
        CarPart = 4,
        Medal = 5,
        Crate = 6,
        RateRewardFlag = 7,
        RacePoints = 8,
        DivisionChange = 9
    };

    private Type m_type = RewardData.Type.None;
    private string m_itemGuid = string.Empty;
    private int m_amount = 0;
    private string m_displayIcon = string.Empty;

    public RewardData(ResponseHelper helper)
    {
        // A missing type key defaults to 0, which is SoftCurrency, not None.
        m_type = (RewardData.Type)helper.GetInt("type", 0);
        m_itemGuid = helper.GetString("itemGUID", string.Empty);
        m_amount = helper.GetInt("amount", 0);
        m_displayIcon = helper.GetString("displayIcon", string.Empty);
    }

    public RewardData(Type type, string itemGuid, int amount, string displayIcon)
    {
        m_type = type;
        m_itemGuid = itemGuid;
        m_amount = amount;
        m_displayIcon = displayIcon;
    }

    public Type RewardType
    {
        get { return m_type; }
    }

    public string ItemGuid
    {
        get { return m_itemGuid; }
    }

    public int Amount
    {
        get { return m_amount; }
    }

    public string DisplayIcon
    {
        get { return m_displayIcon; }
    }
}
