/*
 * Serializable per-player record of a crate placed in a slot, tracking which crate definition it
 * uses and when its unlock expires. Timing members compare the expiry with Game.ServerTime.
 * Members that need the definition look it up through CrateManager by CrateID.
 */
using System;
using UnityEngine;

[Serializable]
public class CrateRecord
{
    [SerializeField] string m_guid;
    [SerializeField] string m_crateId;
    [SerializeField] Crate.Type m_type;
    [SerializeField] DateTime m_expiryDate;
    [SerializeField] int m_slotIndex;

    public CrateRecord(string guid, string crateId, Crate.Type type, DateTime expiryDate, int slotIndex)
	{
        m_guid = string.Empty;
        m_crateId = string.Empty;
        m_type = Crate.Type.None;
        m_expiryDate = new DateTime().ToUniversalTime();
        m_guid = guid;
        m_crateId = crateId;
        m_type = type;
        m_expiryDate = expiryDate;
        m_slotIndex = slotIndex;
	}

    /// <summary>
    /// These static initialisers localise the strings once, when the class is first used, and later
    /// calls reuse that text.
    /// </summary>
    private static string m_hourString = Game.Localise(LocalisationKeys.GENERAL_TIME_HOUR);
    private static string m_minuteString = Game.Localise(LocalisationKeys.GENERAL_TIME_MINUTE);
    private static string m_secondString = Game.Localise(LocalisationKeys.GENERAL_TIME_SECOND);

    public void SetUnlockTime(ZalnoviaTextPro text)
    {
        Crate crateData = CrateManager.Get.GetCrate(m_crateId);
        // FTUE crates always show 15 seconds, while others use the definition's OpeningDuration as
        // hours. For example, 3 hours gives "3" plus the hour text, and 0 hours falls through to
        // "0" plus the second text.
        TimeSpan timespan = IsFTUECrate ? TimeSpan.FromSeconds(15) : TimeSpan.FromHours(crateData.OpeningDuration);
        if(timespan.TotalHours >= 1.0)
        {
            text.text = timespan.TotalHours + m_hourString;
        }
        else if(timespan.TotalMinutes >= 1.0)
        {
            text.text = timespan.TotalMinutes + m_minuteString;
        }
        else
        {
            text.text = timespan.TotalSeconds + m_secondString;
        }
    }

    public string GUID
    {
        get { return m_guid; }
    }

    public string CrateID
    {
        get { return m_crateId; }
        set { m_crateId = value; }
    }

    public Crate.Type Type
    {
        get { return m_type; }
        set { m_type = value; }
    }

    public DateTime ExpiryDate
    {
        get { return m_expiryDate; }
        set { m_expiryDate = value; }
    }

	public int SlotIndex {
		get { return m_slotIndex; }
		set { m_slotIndex = value; }
	}

	public bool IsUnlocking 
	{
		// An expiry equal to a default DateTime converted to UTC is the not-unlocking value; any
		// other expiry means the timer has been set.
		get { return (m_expiryDate != new DateTime().ToUniversalTime()); }
	}
	
	public TimeSpan UnlockDuration 
	{
		// Becomes negative once the expiry has passed.
		get { return (m_expiryDate - Game.ServerTime); }
	}
	
	public int RushCost 
	{
		get 
		{ 
            if(IsFTUECrate)
            {
                return 1;
            }

            int minutes = 0;
			if(IsUnlocking)
			{
                minutes = (int)UnlockDuration.TotalMinutes;
            }
			else
			{
				Crate c = CrateManager.Get.GetCrate(m_crateId);
                minutes = (c.OpeningDuration * 60);
			}

            // Example: a 2-hour crate not yet unlocking gives 120 minutes, 120 / 24 = 5, plus 1 =
            // 6. An expiry passed by 100 minutes gives -4 + 1 = -3, which Max raises to 0.
            int hours = (minutes / 24) + 1;
            return Mathf.Max(hours, 0);
        }
    }
	
	public bool Unlocked 
	{
        // The cast truncates, so less than one second remaining already counts as unlocked.
        get { return (IsUnlocking && (int)UnlockDuration.TotalSeconds <= 0); }
    }

    public bool IsFTUECrate
    {
        get { return Type == Crate.Type.FTUE; }
    }

    public Crate Crate
    {
        // Looked up from CrateManager on every access rather than stored.
        get { return CrateManager.Get.GetCrate(CrateID); }
    }

    public string LocalisedName
    {
        get { return Crate.LocalisedName; }
    }
}
