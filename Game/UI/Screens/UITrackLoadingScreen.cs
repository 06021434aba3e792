using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace UI.Screens
{
    /// <summary>
    /// Animates to the country of the track to race at, and displays header (indicating player is joining race etc)
    /// </summary>
    public class UITrackLoadingScreen : ZalnoviaScreenBase
    {
        /// <summary>
        /// Set true only after the map animation and its short settle delay on the non-FTUE path;
        /// reset on each transition in.
        /// </summary>
        public static bool DidFinishAnimation = false;  // hack to determine if screen has finished showing

        [Header("Track Loading Screen")]
        [SerializeField] private GameObject m_parent;
        [SerializeField] private Transform m_countriesParent;
        [SerializeField] private CinemachineBrain m_cameraBrain;
        [SerializeField] private CinemachineVirtualCamera m_worldCamera;
        [SerializeField] private CinemachineVirtualCamera m_countryCamera;

        private bool m_isAnimatingMap;
        private bool m_isAnimatingCountry;
        private int m_trackIndex;
        private Dictionary<string, Transform> m_countryMarkers;

        private float m_mapAnimationTimer = -1f;              // used to trigger things like showing the country when world map has animated to it
        private bool m_isWaitingToGoToQualifying = false;     // used to wait until we go a small time after the track loaded to show the Qualifying Screen
        private const float k_qualifyingDelay = 4f;           // how long to wait for the world map to rotate etc before showing the Qualifying Screen

        protected override void Awake()
        {
            base.Awake();
            GetCountriesFromParent();
            HideAllCountryMarkers();
            m_parent.SetActive(false);
        }

        private void OnDisconnect()
        {
            // If a player was joining a room where the game has already started, and then they disconnect from the room then stop the coroutine.
            // This is because we naviage back to the menu but then while we are animating (10 secs) the coroutine does not know we changed screen and it navigates to qualifying.
            StopAllCoroutines();
        }

        private void GetCountriesFromParent()
        {
            m_countryMarkers = new Dictionary<string, Transform>(m_countriesParent.childCount);

            for (int i = 0; i < m_countriesParent.childCount; i++)
            {
                var marker = m_countriesParent.GetChild(i);
                // Markers are keyed by the first two letters of their object name, upper-cased, so
                // each name must start with a two-letter country code.
                var countryCode = marker.gameObject.name.Substring(0, 2).ToUpper();

                // change UK to GB for dictionary purposes (Unity can't handle weird dictionary naming)
                if (countryCode == "UK")
                {
                    countryCode = "GB";
                }

                // Only the first marker for a code is kept; later ones are logged and ignored.
                if (!m_countryMarkers.ContainsKey(countryCode))
                {
                    m_countryMarkers.Add(countryCode, marker);
                }
                else
                {
                    Debug.LogWarning("Found the same country more than once (" + countryCode + ") - ignoring!");
                }

                // hide ALL track names in editor and just let the loading screen show its track name
                marker.gameObject.SetActive(false);
            }
        }

        private void HideAllCountryMarkers()
        {
            foreach (var marker in m_countryMarkers)
            {
                marker.Value.gameObject.SetActive(false);
            }
        }

        private Transform GetCountryMarker(string countryCode)
        {
            // Lookups are normalised in the same way as keys, so "uk", "UK" and "GB" all find the
            // same marker.
            countryCode = countryCode.ToUpper();

            // change UK to GB for dictionary purposes (Unity can't handle weird dictionary naming)
            if (countryCode == "UK")
            {
                countryCode = "GB";
            }

            if (m_countryMarkers.ContainsKey(countryCode))
            {
                return m_countryMarkers[countryCode];
            }
            else
            {
                Debug.LogError(string.Format("No country marker found for {0}", countryCode));
                return null;
            }
        }

        //
        // ZALNOVIA METHODS
        //
        public override void OnWillTransitionIn()
        {
            base.OnWillTransitionIn();
            DidFinishAnimation        = false;
            m_isAnimatingMap          = true;
            m_isAnimatingCountry      = false;
            m_mapAnimationTimer       = -1f;
            
            m_parent.SetActive(true);

            // The world camera starts with priority over the country camera, so the Cinemachine
            // brain shows the whole map until the track is ready.
            m_countryCamera.Priority = 0;
            m_worldCamera.Priority = 1;
            HideAllCountryMarkers();

            SubscribeToEvent(OnDisconnect, MultiplayerEventCode.DisconnectedFromMatch);
            SubscribeToEvent(ContinueToQualifying, MultiplayerEventCode.RaceQualifyingReceived);
        }
        
        public override void OnHasTransitionedIn()
        {
            base.OnHasTransitionedIn();

            // The practice race of the FTUE loads a training match track instead of qualifying.
            if (Game.FTUE.IsFTUEInPracticeRace)
            {
                Game.FTUE.CreateTrainingMatch();
                Game.Race.TrackData.Load(OnTrackReady);
            }
            else
            {
                Game.Race.TrackData.LoadQualifying(OnTrackReady);
            }                  

            // Old race data and assets are released while the new track loads.
            RaceManager.DestroyInstance();
            Resources.UnloadUnusedAssets();

            ZalnoviaSingleton<AnalyticsCollector>.Get.TrackLoadStart();

            EnableCountryMarker(Game.Race.TrackData.CountryCode);
        }
        
        public override void OnHasTransitionedOut()
        {
            base.OnHasTransitionedOut();
            m_parent.SetActive(false);
            m_countryCamera.Priority = 0;
            m_worldCamera.Priority = 1;
        }

        private void Update()
        {
            // The timer stays at -1 until AnimateToCountry starts it, so nothing here runs before
            // the track is ready.
            if (m_isAnimatingMap && m_mapAnimationTimer >= 0f)
            {
                // At 2.5 s into the camera move the country info is animated in; the flag stops it
                // firing again.
                if (!m_isAnimatingCountry && m_mapAnimationTimer >= 2.5f)
                {
                    m_isAnimatingCountry = true;
                    AnimateCountryInfo(Game.Race.TrackData.CountryCode, true);
                }

                // After 4 s (k_qualifyingDelay) the map animation counts as done, which releases
                // WaitForAnimationToFinish.
                if (m_mapAnimationTimer >= k_qualifyingDelay)
                {
                    m_isAnimatingMap = false;
                }

                m_mapAnimationTimer += Time.deltaTime;
            }

            if (m_isWaitingToGoToQualifying)
            {
                // Qualifying waits both for the map delay and, during the FTUE's first real race,
                // for the tutorial to stop holding it.
                if(m_mapAnimationTimer < k_qualifyingDelay || (Game.FTUE.IsFtueRunning && Game.FTUE.OnFirstRealRace))
                {
                    return;
                }

                m_isWaitingToGoToQualifying = false;
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.QualifyingScreen);
            }
        }

        //
        // HELPER METHODS
        //
        private void OnTrackReady()
        {
            AnimateToCountry(Game.Race.TrackData.CountryCode);

            Game.Race.CmdPlayerReadyForQualifying();
            // The player is marked ready before the wait, so the server can send qualifying while
            // the map still animates; Update then holds the screen change.
            StartCoroutine(WaitForAnimationToFinish());
        }

        /// <summary>
        /// Currently the loading screen is centered around animation of the map (Cinemachine), so don't move on to Race or Practice screens
        /// until we have waited for the map to UIs. (Just wait the length of the animation!)
        /// </summary>
        private IEnumerator WaitForAnimationToFinish()
        {
            if(Game.FTUE.IsFTUEInPracticeRace)
            {
                yield return new WaitForSeconds(0.1f);
                ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackLoadingHeaderOverlay);
            }

            yield return new WaitWhile(() => 
            {
                return m_isAnimatingMap;
            });

            if(Game.FTUE.IsFTUEInPracticeRace)
            {
                ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);
                yield return new WaitForSeconds(0.2f);          /* let the animations finish */
                Game.Race.FTUEStartRace();
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
            }
            else
            {
                yield return new WaitForSeconds(0.2f);          /* let the animations finish */

                DidFinishAnimation = true;
                if(Game.FTUE.ShouldFreezeWorldMap)
                {
                    // When the FTUE freezes the map, qualifying waits for the next tutorial step
                    // instead of the server event alone.
                    Game.FTUE.OnAdvancedStep += OnAdvancedStep;
                }
            }
        }

        private void OnAdvancedStep()
        {
            // Unsubscribes first so a later FTUE step cannot trigger qualifying again.
            Game.FTUE.OnAdvancedStep -= OnAdvancedStep;
            ContinueToQualifying();
        }

        private void ContinueToQualifying ()
        {
            Debug.Log("Continue to qualifying");
            m_isWaitingToGoToQualifying = true;
        }

        private void AnimateCountryInfo(string countryCode, bool isOn)
        {
            Transform marker = GetCountryMarker(countryCode);

            if (marker != null)
            {
                Animator anim = marker.GetComponent<Animator>();

                if (anim != null)
                {
                    // Requires an Animator on the marker with a "Selected" bool parameter; markers
                    // without one are skipped.
                    anim.SetBool("Selected", isOn);
                }
            }
        }

        private void AnimateToCountry(string countryCode)
        {
            Transform countryMarker = GetCountryMarker(countryCode);

            if (countryMarker != null)
            {
                if (!countryMarker.gameObject.activeSelf)
                {
                    countryMarker.gameObject.SetActive(true);
                }

                m_countryCamera.LookAt      = countryMarker;
                m_countryCamera.Follow      = countryMarker;
                // Swapping priorities makes the Cinemachine brain blend from the world camera to
                // the country camera.
                m_countryCamera.Priority    = 1;
                m_worldCamera.Priority      = 0;
                m_isAnimatingMap            = true;
                // Starting the timer at 0 begins the timed steps in Update.
                m_mapAnimationTimer         = 0f;
            }
        }

        private void EnableCountryMarker(string countryCode)
        {
            Transform marker = GetCountryMarker(countryCode);

            if (marker != null)
            {
                marker.gameObject.SetActive(true);
            }
        }
    }
}
