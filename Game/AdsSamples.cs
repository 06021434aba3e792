using UnityEngine;
using UnityEngine.UI;

public class AdsSamples : MonoBehaviour
{
    [SerializeField]
    private Zalnovia.AdsManager m_adsManager;
    [SerializeField]
    private Button m_w2eButton;
    [SerializeField]
    private Button m_interstitialButton;

    [SerializeField]
    private bool m_useTestSettings; // set this to allow using Zalnovia Ads Demo IDs


    private void Awake()
    {
        if (m_useTestSettings)
        {
            // Runs before AdsManager.Create, so the settings object is already in the scene.
            LoadSampleSettings();
        }

        //This is an example call - use a suitable UI element to set this in your own projects
        ZalnoviaAds.SetGDPRConsent(ZalnoviaAds.GDPRConsent.Given);//Store and update players personalization preferences.

        //Initialise the Zalnovia Ads Manager
        Zalnovia.AdsManager.Create();
        ZalnoviaAds zalnoviaAds = ZalnoviaAds.Get;

        //Register listeners for button taps
        m_w2eButton.onClick.AddListener(TriggerW2EPlacement);
        m_interstitialButton.onClick.AddListener(TriggerInterstitial);

        //Register listeners for ZalnoviaAds events. These will be called when an ad is closed or when the user earns a reward.
        ZalnoviaAds.AdClosed += OnAdClosed;
        ZalnoviaAds.IncentivePerformed += OnIncentivePerformed;
        ZalnoviaAds.InterstitialClosed += OnInterstitialClosed;
    }

    private void LoadSampleSettings()
    {
        //Load the scriptable object that contains the Zalnovia Ads Demo IDs. Once you're ready to inject the ads SDK into your own project, you can use the a similar method to pass your own IDs.
        string fileToUse = "ZalnoviaAdsAndroidTest";//Make sure this is an Android device, as the demo IDs are stored in the Android Resources folder 
        // Resources.Load returns null when no asset of this name is in a Resources folder;
        // Instantiate then throws, and the rest of Awake never runs.
        GameObject loadedObject = (GameObject)Resources.Load(fileToUse);
        Instantiate(loadedObject);
    }

    void OnDestroy()
    {
        //Unregister listeners when the object is destroyed
        m_w2eButton.onClick.RemoveAllListeners();
        m_interstitialButton.onClick.RemoveAllListeners();

        // These events are static, so without removing the handlers they would keep calling into
        // this destroyed object.
        ZalnoviaAds.AdClosed -= OnAdClosed;
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
        ZalnoviaAds.InterstitialClosed -= OnInterstitialClosed;
    }

    private void TriggerW2EPlacement()
    {
        // Both buttons call the same method; only the zone differs.
        m_adsManager.ShowAdIfRequired(Zalnovia.AdsManager.AdZone.Default);
    }

    private void TriggerInterstitial()
    {
        m_adsManager.ShowAdIfRequired(Zalnovia.AdsManager.AdZone.HomeScreen);
    }

    private void OnAdClosed()
    {
        Debug.Log("AdsSample: Ad closed.");
    }

    private void OnIncentivePerformed(string a_reward, int a_amount)
    {
        Debug.Log($"AdsSample: Incentive performed. Rewarded: {a_amount} {a_reward}");
    }

    private void OnInterstitialClosed()
    {
        Debug.Log("AdsSample: Interstitial ad closed.");
    }
}
