/*
 * Records one player's entry into a weekly event: identity, event and version, region, social ID,
 * display name, bucket and entry time. It is built from explicit values or from a server response.
 */
using System;

public class WeeklyEventPlayerData
{

    public WeeklyEventPlayerData(string zalnoviaId, string eventID, int eventVersion, DateTime entryDateTime, string region, string socialID, string displayName, string bucketID)
    {
        ZalnoviaID = zalnoviaId;
        EventID = eventID;
        EventVersion = eventVersion;
        EntryDateTime = entryDateTime;
        Region = region;
        SocialID = socialID;
        DisplayName = displayName;
        BucketID = bucketID;
    }

    /// <summary>
    /// Absent keys become empty strings, 0 or default(DateTime), which is DateTime.MinValue, so
    /// callers cannot tell a missing field from a real empty value.
    /// </summary>
    public WeeklyEventPlayerData(ResponseHelper helper)
    {
        ZalnoviaID = helper.GetString("zalnoviaId", string.Empty); 
        EventID = helper.GetString("eventId", string.Empty);
        EventVersion = helper.GetInt("eventVersion", 0);
        EntryDateTime = helper.GetDateTime("entryDateTime", default(DateTime));
        Region = helper.GetString("region", string.Empty);
        SocialID = helper.GetString("socialId", string.Empty);
        DisplayName = helper.GetString("displayName", string.Empty);
        BucketID = helper.GetString("bucketId", string.Empty); 
    }

    public string ZalnoviaID { get; private set; }
    public string EventID { get; private set; } 
    public int EventVersion { get; private set; }
    public DateTime EntryDateTime { get; private set; }
    public string Region { get; private set; }
    public string SocialID { get; private set; }
    public string DisplayName { get; private set; }
    public string BucketID { get; private set; }
}
