// Stand-in for the ad network behind ZalnoviaAds, which is not here: it has no ad to show. Only a
// test's own call (StandInSetAdAvailable) gives it an ad. As a network's SDK does, it answers a
// show on a later frame, through an object of its own in the scene: the ad watched to the end, or
// none shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ads
{
    public static class AdNetwork
    {
        static bool s_hasAd;
        static Answers s_answers;

        /// <summary>
        /// Stand-in only, for tests: whether the network has an ad to show.
        /// </summary>
        public static void StandInSetAdAvailable(bool available)
        {
            s_hasAd = available;
        }

        public static bool HasAd(int zoneId)
        {
            return s_hasAd;
        }

        /// <summary>
        /// Shows an ad of the zone; closed gets true on a later frame once it has been watched, false
        /// when there was none to show. An ad that is shown is used up.
        /// </summary>
        public static void Show(int zoneId, Action<bool> closed)
        {
            bool shown = s_hasAd;
            s_hasAd = false;
            if (s_answers == null)
            {
                var callbacks = new GameObject(nameof(AdNetwork));
                UnityEngine.Object.DontDestroyOnLoad(callbacks);
                s_answers = callbacks.AddComponent<Answers>();
            }
            int frame = Time.frameCount;
            s_answers.Pending.Add(new KeyValuePair<int, Action>(frame, () => closed(shown)));
        }

        /// <summary>
        /// The object the network's answers come through, in a frame after the one they were asked in.
        /// </summary>
        class Answers : MonoBehaviour
        {
            public readonly List<KeyValuePair<int, Action>> Pending = new List<KeyValuePair<int, Action>>();

            void Update()
            {
                List<KeyValuePair<int, Action>> due = Pending.FindAll(answer => answer.Key < Time.frameCount);
                Pending.RemoveAll(answer => answer.Key < Time.frameCount);
                foreach (KeyValuePair<int, Action> answer in due)
                {
                    answer.Value();
                }
            }
        }
    }
}
