namespace QuaroLia
{
    using UnityEngine;

    ///<summary>

        /// Holds a track scene's layout for the race code; it sits under the track's ClientTrack
        ///
        ///</summary>
    public class AITrack : MonoBehaviour
    {
        public TrackLayout layout = new TrackLayout();

        /// <summary>
        /// Custom splines would replace stretches of the baked layout; the layouts here carry the
        /// whole loop in their points, so there is nothing to replace.
        /// </summary>
        public void ApplyCustomSplines()
        {
        }
    }
}
