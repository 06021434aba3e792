/*
 * Parses one weekly event from a server response into read-only properties and builds its list of
 * division prizes. Missing fields fall back to empty strings, zeros or default dates.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// What a weekend race event is - multiple divisions, multiple buckets
/// </summary>

public class WeeklyEvent
{
    public WeeklyEvent(ResponseHelper responseHelper)
    {
        EventID = responseHelper.GetString("id", string.Empty); 
        EventVersion = responseHelper.GetInt("version", 0);
        StartDate = responseHelper.GetDateTime("startDate", default(DateTime));
        EndDate = responseHelper.GetDateTime("endDate", default(DateTime));
        Name = responseHelper.GetString("name", string.Empty); 
        Description = responseHelper.GetString("description", string.Empty);
        EventType = responseHelper.GetInt("eventType", 0);
        // A missing state defaults to Inactive, which the start-date check below can still change.
        State = (WeeklyEventState)responseHelper.GetInt("state", (int)WeeklyEventState.Inactive);
        BucketSize = responseHelper.GetInt("bucketSize", 0);
        DivisionPrizes = new List<DivisionPrizeData>(); 
        // An event still marked Inactive whose start date is already past by server time is
        // treated as Running locally, e.g. a start one hour ago reads as Running.
        if (State == WeeklyEventState.Inactive && StartDate < Game.ServerTime)
        {
            State = WeeklyEventState.Running;
        }

        List<object> divisionRawData = responseHelper.GetList<object>("prizeDefinitions");
        // Each prize definition becomes one DivisionPrizeData, kept in server order.
        foreach (IDictionary<string, object> divisionPrizeData in divisionRawData)
        {
            ResponseHelper div = new ResponseHelper(divisionPrizeData);
            DivisionPrizes.Add(new DivisionPrizeData(div));
        }

    }


    public string EventID { get; private set; }
    public int EventVersion { get; private set; }
    public DateTime StartDate { get; private set; }
    public DateTime EndDate { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public int EventType { get; private set; }
    public WeeklyEventState State { get; private set; }
    public int BucketSize { get; private set; }
    public List<DivisionPrizeData> DivisionPrizes { get; private set; }
}
