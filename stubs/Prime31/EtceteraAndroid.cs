// Stand-in for Prime31's Etcetera plugin for Android (Prime31.EtceteraAndroid): native dialogs,
// the store review page and share sheets are not here; each call logs and does nothing.
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static void openReviewPageInPlayStore(bool inAppIfPossible)
        {
            Debug.Log("EtceteraAndroid: no store review page here.");
        }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserTitle, string pathToImage)
        {
            Debug.Log("EtceteraAndroid: no share sheet here; not shared: " + text);
        }

        public static void shareImageWithNativeShareIntent(string pathToImage, string chooserTitle)
        {
            Debug.Log("EtceteraAndroid: no share sheet here; not shared: " + pathToImage);
        }
    }
}
