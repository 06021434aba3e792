/*
 * Looks up track data assets in a serialized list, either by layout GUID compared as a string or
 * by asset name, returning the first match or null.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Prototype/Full Track List")]
public class FullTrackList : ExportableScriptableObject {
   [SerializeField]
   public F1TrackData[] TrackList;

   public F1TrackData GetTrackByGUID(System.Guid trackGuid) {
      // Compared against TrackLayoutGUID in the default Guid string format.
      string trackString = trackGuid.ToString();
      foreach (F1TrackData plan in TrackList) {
         if (plan.TrackLayoutGUID == trackString) {
            return plan;
         }
      }
      
      return null;
   }

   public F1TrackData GetTrackByName(string name)
   {
      foreach (F1TrackData plan in TrackList)
      {
         if (plan.name == name)
         {
            return plan;
         }
      }

      return null;
   }
}
