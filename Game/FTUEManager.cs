/*
 * Runs the first-time-user tutorial as a chain of configured steps. Init picks a configuration.
 * SetFlagsFromServer or Resume decides where to restart. LoadStep and ShowCurrentStep present a
 * step, and Next advances it when Update auto-skips, when a subscribed unblock event fires, or
 * right away when the step has nothing to show. Progress is kept in
 * SaveManager.Current.m_currentFTUEStep, while two dictionaries hold local permission flags
 * gathered from reached steps and flag states sent by the server. During a race, Update also eases
 * the fake race speed and watches camera zoom and yaw for tutorial gestures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using P31;
using UnityEngine;

public class FTUEManager : MonoBehaviour {
   public const string kStarterCardsRewardedFlag = "StarterCardsAwarded";     
   public const string kTrainingRaceRewardedFlag = "TrainingRaceReward";
   public const string kEasyRace1FlagName = "EasyRace1Reward";
   public const string kEasyRace2FlagName = "EasyRace2Reward";
   public const string kSocialLoginRewardClaimed = "SocialLoginRewardClaimed";
   
   [SerializeField] private FTUEConfiguration m_defaultConfig;
   [SerializeField] private FTUEUI m_UIPrefab;
   [System.Serializable]
   private class FTUEConfigTestGroup
   {
      /// <summary>
      /// A test group is matched against ZalnoviaScreenManager.ABTestingGroup in Init to swap in
      /// Config.
      /// </summary>
      public ScreenResource.ABGroup Group;
      public FTUEConfiguration Config;
   }
   [SerializeField, Header("A/B Testing")] private FTUEConfigTestGroup[] m_abConfigs;
   [SerializeField, Header("Debug Starting Step")] private FTUEStepConfigId m_debugStartStepId;
   
   private FTUEConfiguration m_config;
   /// <summary>
   /// Becomes true one frame after a step's text finishes showing. CanInteractWithCamera waits for
   /// it, so camera input is ignored while the dialog is still animating in.
   /// </summary>
   private bool m_isStepFullyShown;

   [SerializeField] private TeamLoadout m_ftueTeamLoadout;

   public System.Action OnAdvancedStep;

   public bool IsFirstTimeUser { get; protected set; }
   public string CurrentStepId { get; protected set; }
   public bool IsStepVisible { get; protected set; }
   
   private bool m_isFtueRunning;
   private FTUEStepConfig m_currentStep;
   private FTUEUI m_ftueUIInstance;
   
   private float m_stepTimer;

   private float m_startingZoom;
   private float m_startingRotation;

   private RouterSubscription m_eventSubscription;

   /// <summary>
   /// Only presence matters: HasFlag checks ContainsKey, so storing false would still count as set.
   /// Entries are added when a step is shown or when earlier steps are replayed by SetFlagsForStep.
   /// </summary>
   private Dictionary<EFTUELocalFlag, bool> m_localFTUEFlags;
   /// <summary>
   /// Filled from the server response and compared by enum order, so any state at or above
   /// Completed counts as done.
   /// </summary>
   private Dictionary<string, EFTUEFlagState> m_serverFlags;

   /// <summary>
   /// Current playback speed written to the client race each frame. UpdateRace moves it along a
   /// curve instead of jumping it.
   /// </summary>
   private float m_raceSpeed = 1.0f;
   private float m_raceSpeedChangeTimer;
   private bool m_isRaceStopping = false;
   private bool m_isAnimatingRaceSpeed = false;

   private bool m_shouldControlAudio;

   private bool m_loadedPreOpenCardScreen;
   
   public FTUEUI FTUEUIInstance {
      get { return m_ftueUIInstance; }
   }
   
   public int NumberOfEasyRaces {
      get { return 2; }
   }

   public int FTUEPracticeRaceLaps {
      get { return m_config ? m_config.FTUEPracticeRaceLaps : 0; }
   }

   public float TyreConditionPitStopTrigger {
      get { return m_config ? m_config.TyreConditionPitStopTrigger : 0; }
   }

   public bool CanRotateRaceCamera {
      get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraRotate); }
   }

   public bool CanZoomRaceCamera {
      get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraZoom); }
   }

   public bool CanToggleRaceCamera {
      get { return CanInteractWithCamera && HasFlag(EFTUELocalFlag.AllowCameraToggle); }
   }

   public bool CanSwitchDrivers {
      get { return HasFlag(EFTUELocalFlag.AllowChangingDrivers); }
   }

   public bool CanPit {
      get { return HasFlag(EFTUELocalFlag.AllowPitStops); }
   }

   public bool CanCancelPit {
      get { return HasFlag(EFTUELocalFlag.AllowCancelingPitStops); }
   }

   public bool CanChangeSpeed {
      get { return HasFlag(EFTUELocalFlag.AllowChangingDriverSpeed); }
   }

   public bool ShouldScrollToNewDrivers {
      get { return IsCurrentStepFlagged(EFTUELocalFlag.FocusOnNewDrivers); }
   }

   public bool ShouldFocusOnSeries2 {
      get { return IsCurrentStepFlagged(EFTUELocalFlag.FocusOnSeries2); }
   }

   /// <summary>
   /// Matchmaking stays frozen until a step carrying the Matchmaking flag has been reached.
   /// </summary>
   public bool ShouldFreezeMatchmaking {
      get { return !HasFlag(EFTUELocalFlag.Matchmaking); }
   }

   public bool ShouldFreezeWorldMap {
      get { return !HasFlag(EFTUELocalFlag.WorldMapAnimationComplete); }
   }

   public bool CanUseBackAction {
      get { return HasFlag(EFTUELocalFlag.AllowBackAction); }
   }

   public bool ShouldFakeNoCurrencies {
      // Currencies appear empty while the tutorial is in progress, until the WaitForCrateToUnlock
      // step is reached. ShowCurrentStep routes CurrencyChanged at that point so the UI can
      // refresh.
      get { return IsFTUEInProgress && !HasFlag(EFTUELocalFlag.WaitForCrateToUnlock); }
   }

   public bool ShowFreeCrateTimer {
      get { return HasFlag(EFTUELocalFlag.FreeCrateNotifications); }
   }

   public bool CanOpenFreeCrate {
      get { return HasFlag(EFTUELocalFlag.AllowBackAction); }
   }

   public bool IsOnEasyRace {
      get { return IsOnEasyRace1 || IsOnEasyRace2; }
   }

   public bool IsOnEasyRace1 {
      // True when the server has no entry for the flag or reports it below Completed.
      get { return !IsServerFTUEFlagCompleted(kEasyRace1FlagName); }
   }

   public bool IsOnEasyRace2 {
      get { return !IsServerFTUEFlagCompleted(kEasyRace2FlagName); }
   }

   public int EasyRaceIndex {
      // For example, when the first easy race is completed but the second is not, this returns 1.
      // It returns -1 once both are completed.
      get { return IsOnEasyRace1 ? 0 : (IsOnEasyRace2 ? 1 : -1); }
   }

   public bool IsFTUEInProgress {
      get {
         // With no configuration loaded, nothing is ever reported as in progress.
         if (m_config == null) {
            return false;
         }
         
         string currentStepId = SaveManager.Current.m_currentFTUEStep;
         return !m_config.IsLastStep(currentStepId);
      }
   }

   public bool IsFTUEInPracticeRace {
      get { return !HasFlag(EFTUELocalFlag.BackFromTrainingRace); }
   }

   /// <summary>
   /// Outside a visible tutorial step the camera is free. During one, the step must have finished
   /// showing and must itself be a zoom, rotate or toggle step.
   /// </summary>
   private bool CanInteractWithCamera {
      get {
         if (IsFTUEInProgress && IsStepVisible) {
            return m_isStepFullyShown && (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom) || IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate) || IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraToggle));
         }

         return true;
      }
   }

   public bool IsFtueRunning {
      get { return m_isFtueRunning; }
   }

   private bool m_blockLiveryCameraMovement = false;
   public bool BlockLiveryCameraMovement => m_blockLiveryCameraMovement;
   
   /// <summary>
   /// Must run before the flag helpers or SetFlagsFromServer with an empty response, since both
   /// rely on the dictionaries created here.
   /// </summary>
   public void Init() {
      m_localFTUEFlags = new Dictionary<EFTUELocalFlag, bool>();
      m_serverFlags = new Dictionary<string, EFTUEFlagState>();

      m_config = m_defaultConfig;
      
      // Override config asset if running an A/B test and a config for this group was assigned 
      if (m_abConfigs != null && m_abConfigs.Length > 0) {
         // The first entry whose group matches wins. The default configuration stays in place when
         // none match.
         foreach (var config in m_abConfigs) {
            if (config.Group == ZalnoviaScreenManager.ABTestingGroup) {
               m_config = config.Config;
               Log($"Loaded custom config for test group {config.Group}: {m_config.name}");
               break;
            }
         }
      }
      
      if (m_config == null) {
         LogError("No config asset found for FTUE!");
      }
   }
   
   public void SetFlagsFromServer(IDictionary<string, object> responseData)
   {
      // Responses from this overload never trigger Resume.
      SetFlagsFromServer(new ResponseHelper(responseData), false);
   }

   public void SetFlagsFromServer(ResponseHelper response, bool isFromBoot)
   {
      // Expects the flags under ftueProgress.ftueFlags. The previous server flags are cleared only
      // when that dictionary is present.
      ResponseHelper ftueProgress = new ResponseHelper(response.GetDictionary("ftueProgress"));
      if (ftueProgress != null && ftueProgress.ContainsKey("ftueFlags"))
      {
         IDictionary<string, object> ftueFlags = ftueProgress.GetDictionary("ftueFlags");
         if (ftueFlags != null)
         {
            if (m_serverFlags == null)
            {
               m_serverFlags = new Dictionary<string, EFTUEFlagState>();
            }
            else
            {
               m_serverFlags.Clear();
            }
            
            foreach (KeyValuePair<string, object> kvp in ftueFlags)
            {
               string flagName = kvp.Key; 
               // Each value must arrive boxed as a long. It is unboxed first and then narrowed to
               // int for the enum cast.
               int value = (int) ((long) kvp.Value);
               m_serverFlags[flagName] = (EFTUEFlagState) value;
               // Any flag at all from the server marks the user as returning. Resume can set this
               // back to true if the resume point is the first step.
               IsFirstTimeUser = false;
            }
         }
      }

      // Having the first easy race flag in any state sends the saved progress to FTUE_END.
      // Otherwise, having the starter cards moves the player to the post-crate step, unless the
      // saved step already resumes at FTUE_SERIES.
      if (m_serverFlags.ContainsKey(kEasyRace1FlagName))
      {
         Debug.Log("User has EasyRace1Reward - they finished the FTUE. Set current step to FTUE_END.");
         SaveManager.Current.m_currentFTUEStep = "FTUE_END";
      }
      else if (m_serverFlags.ContainsKey(kStarterCardsRewardedFlag))
      {
         string savedStepId = SaveManager.Current.m_currentFTUEStep;
         if (!String.IsNullOrEmpty(savedStepId))
         {
            string resumeStepId = m_config.GetStepResumePoint(savedStepId).Id;
            if (resumeStepId != "FTUE_SERIES")
            {
               Debug.Log("User has StarterCardsAwarded - they got the starter cards. Set current step to FTUE_SERIES.");
               SaveManager.Current.m_currentFTUEStep = "FTUE_POST_OPEN_CRATE";
            }
         }
         else
         {
            Debug.LogError("SaveManager.Current.m_currentFTUEStep was null or empty - it should not be at this point in the flow");
         }	      
      }

      if (isFromBoot)
      {
         Resume();
      }
   }

   /// <summary>
   /// Picks the saved step, or the first step when none is saved, maps it through the
   /// configuration's resume point, and restarts there.
   /// </summary>
   public void Resume() {
      if (m_config == null) {
         return;
      }

      var currentStepId = SaveManager.Current.m_currentFTUEStep;
      string firstStepId = m_config.GetFirstStep().Id;
      if (String.IsNullOrEmpty(currentStepId))
      {
         currentStepId = m_config.GetFirstStep().Id;
      }
      
      string resumeStepId = firstStepId;
      if (!string.IsNullOrEmpty(currentStepId))
      {
         resumeStepId = m_config.GetStepResumePoint(currentStepId).Id;	         
      }

      // Check if this is the first time this user has ever played. If so, skip resuming and restart FTUE
      if (m_config.IsFirstStep(resumeStepId)) {
         IsFirstTimeUser = true;
      }
      
      Log($"Get step resume point: [{currentStepId}] => [{resumeStepId}]");
            
      ResumeFromStep(resumeStepId);
   }

   private void Log(string message)
   {
      // Prefixes every message with a bold, coloured [FTUE] tag before handing it to ZalnoviaCore.
      message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
      ZalnoviaCore.Log(message);
   }
   
   private void LogWarning(string message)
   {
      message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
      ZalnoviaCore.LogWarning(message);
   }
   
   private void LogError(string message)
   {
      message = $"<b><color=#85144b>[FTUE]</color></b> {message}";
      ZalnoviaCore.LogError(message);
   }
   
   /// <summary>
   /// Save/Load
   /// </summary>
   /// 
   public void Restart() {
      // Clearing and saving the step makes the next Resume start from the first step.
      SaveManager.Current.m_currentFTUEStep = string.Empty;
      SaveManager.Save();
   }

   public bool OnFirstRealRace { get; private set; }

   /// <summary>
   /// Finishes locally first, then tells the backend that the starter cards and both easy races are
   /// done, so that later SetFlagsFromServer calls map the player to FTUE_END.
   /// </summary>
   public void Skip() {
      FinishFTUE();
      BackendAPI.ClaimFTUEStarterCards(null, null);
      BackendAPI.SetFTUERaceFlag($"{kEasyRace1FlagName}", EFTUEFlagState.Completed, null);
      BackendAPI.SetFTUERaceFlag($"{kEasyRace2FlagName}", EFTUEFlagState.Completed, null);
      
      // Analytics event to denote that the user skipped the FTUE
      AnalyticsCollector.Get.SkipFTUE();
      
      EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
   }

   public static bool KeepBlockerFadedIn { get; private set; }
   public bool IsReadyForNext { get; set; }

   private bool m_keepingDialog = false;
   /// <summary>
   /// Advances from m_currentStep. It hides the current step, notifies OnAdvancedStep, and then
   /// loads the next step, or finishes the tutorial when there is none.
   /// </summary>
   public void Next() {
      IsReadyForNext = false;
      // A subscription that is still live here means Next was reached without the unblock event.
      // It is disposed so it cannot advance again later.
      if (m_eventSubscription != null)
      {
         Debug.LogError($"Failed to call correct unblocking event listener  in FTUE Next- {m_currentStep.Id}");
         ClearEventSubscription();
      }

      // Sticky: once the New Drivers step has been left, this stays true for the rest of the
      // session.
      m_loadedPreOpenCardScreen |= m_currentStep.Id == "FrontEnd New Drivers";

      FTUEStepConfig nextStep = GetNextStep();
      if (m_currentStep.KeepBlockerFadedIn)
      {
         KeepBlockerFadedIn = true;
      }
      else
      {
         KeepBlockerFadedIn = false;
      }

      if (nextStep != null)
      {
         if (nextStep.Id == "FrontEnd Matchmaking")
         {
            OnFirstRealRace = true;
         }
         // Because && binds tighter than ||, the dialog is kept in three cases. The first is when
         // both steps use the same character (or the InsideTextBox and ReFuel pair), both have
         // text, the vertical anchors match, the next step has no delay and is not Qualifying. The
         // second is when the next step is the post-open-crate step. The third is when the next
         // step is the Open Cards Screen after New Drivers has been seen.
         m_keepingDialog = (m_currentStep.CharacterType == nextStep.CharacterType || 
                           (m_currentStep.CharacterType == EFTUECharacterType.InsideTextBox && nextStep.CharacterType == EFTUECharacterType.ReFuel) ||
                           (m_currentStep.CharacterType == EFTUECharacterType.ReFuel && nextStep.CharacterType == EFTUECharacterType.InsideTextBox)) &&
                           (m_currentStep.Texts.Length > 0 && nextStep.Texts.Length > 0 && Mathf.Approximately(m_currentStep.UIAnchor.y, nextStep.UIAnchor.y) &&
                            Mathf.Approximately(nextStep.Delay, 0.0f) && nextStep.Id != "FrontEnd Qualifying")
                           || nextStep.Id == "FTUE_POST_OPEN_CRATE" || nextStep.Id == "FrontEnd Open Cards Screen" && 
                           m_loadedPreOpenCardScreen;
      }
      else
      {
         m_keepingDialog = false;
      }
      HideCurrentStep(m_keepingDialog);
   
      OnAdvancedStep?.Invoke();
            
      if (m_currentStep == null) {
         LogError("Trying to move to next step when current one is NULL?");
         return;
      }
      
      if (nextStep == null) {
         Log("Next Step - no next step found, done?");
         m_isFtueRunning = false;
         FinishFTUE();
         return;
      }

      // Livery camera movement is blocked from the Liveries Confirmed step until Race Start.
      if (nextStep.Id == "FTUE Liveries Confirmed")
      {
         m_blockLiveryCameraMovement = true;
      }
      else if (nextStep.Id == "Race Start")
      {
         m_blockLiveryCameraMovement = false;
      }
      
      m_isFtueRunning = true;
      LoadStep(nextStep.Id);
   }

   /// <summary>
   /// Follows NextStepId. If that step is the free-crate notification step and the player already
   /// allows local notifications, exactly one step is skipped past it.
   /// </summary>
   private FTUEStepConfig GetNextStep()
   {

      string nextStepId = m_currentStep.NextStepId;      
      FTUEStepConfig nextStep = m_config.GetStep(nextStepId);
      if (nextStep != null && nextStep.LocalFlag == EFTUELocalFlag.FreeCrateNotifications && SaveManager.Current.m_showLocalNotifications)
      {
         Log("Skipping local notifications step since they're enabled for the user");
         nextStep = m_config.GetStep(nextStep.NextStepId);
      }
      
      return nextStep;
   }
   
   public void CreateTrainingMatch() {
      Log("CreateTrainingMatch");      
      Game.MatchMaking.CreateFTUEMatch(m_config.TrainingRaceConfig);
   }

   public void CreateEasyMatch(int raceIndex) {
      Log("CreateEasyMatch");      
      Game.MatchMaking.CreateEasyMatch(m_config.EasyRaceConfigs[raceIndex]);
   }
   
   public void Hide() {
      HideCurrentStep(false);
   }
   
   private void Update() {
      // Nothing runs until a step is loaded. FinishFTUE clears the current step, so this also
      // stops processing after the end.
      if (m_config == null || m_currentStep == null) {
         return;
      }

      // If we're not in a match, halt FTUE processing
      if (!Game.IsOnline)
      {
         // Offline, the fake race is frozen at speed 0, and step timers do not advance.
         if (FakeServer.Race != null)
         {
            FakeServer.Race.SetSpeed(0f);
         }

         return;
      }
      
      m_stepTimer += Time.deltaTime;
      
      UpdateRace();
      
      if (IsStepVisible && IsReadyForNext) {
         // Autoskip for steps with no timers nor interactions (e.g. setting up flags/confirming confetti/etc.)
         if ((!m_currentStep.UserHasActionToPerform && m_currentStep.Texts.Length == 0) ||
             (m_currentStep.UserHasActionToPerform && m_currentStep.UnblockEvent == MultiplayerEventCode.None)) {
            FTUEStepConfig nextStep = GetNextStep();
            if (nextStep != null && nextStep.IsReadyToShow(0.0f) && !m_config.IsLastStep(nextStep.Id))
            {
               Next();
            }

            // Reached when GetNextStep finds nothing, so Next was not called above.
            if (nextStep == null)
            {
               Log("Next Step - no next step found, done?");
               m_isFtueRunning = false;
               FinishFTUE();
            }
         }
      }
      else {
         // Hidden steps are re-checked each frame against their delay, using the accumulated step
         // timer.
         if (m_currentStep.IsReadyToShow(m_stepTimer)) {
            ShowCurrentStep();
         }
      }
   }

   private void UpdateRace()
   {
      if (FakeServer.Race == null) {
         return;
      }

      // A change between pausing and running restarts the speed animation from zero, using the
      // slow-down curve or the speed-up curve.
      Boolean stopRace = m_currentStep.ShouldPauseRace(m_stepTimer);
      if (m_isRaceStopping != stopRace)
      {
         m_isAnimatingRaceSpeed = true; 
         m_isRaceStopping = stopRace;
         m_raceSpeedChangeTimer = 0.0f;
      }

      if (m_isAnimatingRaceSpeed)
      {
         AnimationCurve curve = !m_isRaceStopping ? m_config.SpeedUpRaceCurve : m_config.SlowDownRaceCurve;
         float duration = !m_isRaceStopping ? m_config.SpeedUpRaceDuration : m_config.SlowDownRaceDuration;
         
         // The timer is clamped to the duration, and the animation ends on the curve's final
         // point. For example, with a duration of 0.5 the curve is read at 0.5 after 0.25 seconds
         // and at 1.0 from 0.5 seconds on.
         if (m_raceSpeedChangeTimer >= duration)
         {
            m_raceSpeedChangeTimer = duration;
            m_isAnimatingRaceSpeed = false;
         }
         
         m_raceSpeed = curve.Evaluate(m_raceSpeedChangeTimer / duration);
         m_raceSpeedChangeTimer += Time.deltaTime;         
      }
      else
      {
         m_raceSpeedChangeTimer = 0f;
      }

      QuaroLia.ClientRace.SetSpeed(m_raceSpeed, true);

      // Listen for when the user zooms and/or rotates the camera
      if (IsStepVisible) {
         if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom)) {
            // Compared with the zoom captured in LoadStep. The event is routed on every frame the
            // difference stays at or above the required amount.
            float zoomDelta = Mathf.Abs(RaceManager.CameraController.TouchCamera.CurrentZoom - m_startingZoom);
            if (zoomDelta >= m_config.CameraZoomRequired) {
               EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerZoomedCamera);
            }
         }

         if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate)) {
            // Folds the yaw difference to the shorter way round. For example, a start of 350 and a
            // current of 10 give 340, which becomes 20.
            float deltaRotation = Mathf.Abs(RaceManager.CameraController.TouchCamera.CurrentYaw - m_startingRotation) % 360.0f;
            if (deltaRotation > 180.0f) {
               deltaRotation = 360.0f - deltaRotation;
            }

            if (deltaRotation >= m_config.CameraRotationRequired) {
               EventRouter.Global.RouteEvent(MultiplayerEventCode.PlayerRotatedCamera);
            }
         }
      }
   }
   
    /// <summary>
    /// Replays the flags of every earlier step so permissions match a player who played through. It
    /// loads the step unless it is the last one.
    /// </summary>
    void ResumeFromStep(string stepId)
    {
       SetFlagsForStep(stepId);

       if (!m_config.IsLastStep(stepId))
       {
          // Resume on this step
        LoadStep(stepId);
       }	
    }

    private void SetFlagsForStep(string stepId)
    {
      // Walks the ordered step ids up to stepId and marks each earlier step's local flag. For ids
      // [A, B, C] and stepId C, the flags of A and B are set. An id not in the list marks every
      // step.
      string[] stepIds = m_config.GetStepIds();
      
      for (int i = 0; i < stepIds.Length; ++i) {
         if (stepIds[i] == stepId) {
            break;
         }
        
        FTUEStepConfig step = m_config.GetStep(stepIds[i]);
        m_localFTUEFlags[step.LocalFlag] = true;
      }
    }
    
   
   /// <summary>
   /// FTUE Flags
   /// </summary>
   private bool HasFlag(EFTUELocalFlag flag) {
      return m_localFTUEFlags != null && m_localFTUEFlags.ContainsKey(flag);
   }

   private void ClearEventSubscription()
   {
      if (m_eventSubscription != null)
      {
         m_eventSubscription.Dispose();
         m_eventSubscription = null;
      }
   }

   private bool IsCurrentStepFlagged(EFTUELocalFlag flag) {
      return m_currentStep != null && m_currentStep.LocalFlag == flag;
   }

   public bool IsServerFTUEFlagCompleted(string flagName) {
      // States rank by enum order, so anything at or past Completed counts.
      if (m_serverFlags != null && m_serverFlags.ContainsKey(flagName) && m_serverFlags[flagName] >= EFTUEFlagState.Completed) {
         return true;
      }

      return false;
   }

    /// <summary>
    /// FTUE Steps
    /// </summary>
    private void LoadStep(string stepId) {
        // An id that is not found leaves the current step null and not visible. Update then does
        // nothing.
        var step = m_config.GetStep(stepId);
        
        m_stepTimer = 0.0f;
        m_currentStep = step;
        IsStepVisible = false;

        if (m_currentStep == null) {
            return;
        }
        CurrentStepId = stepId;

        // Updates only the in-memory save. Writing it to storage happens in Restart and
        // FinishFTUE.
        SaveManager.Current.m_currentFTUEStep = stepId;

        Log($"LoadStep({stepId}): {step.Id}");
        
        // Captures the camera baselines that UpdateRace measures zoom and rotation gestures
        // against.
        if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraZoom)) {
            m_startingZoom = RaceManager.CameraController.TouchCamera.CurrentZoom;
        }
        
        if (IsCurrentStepFlagged(EFTUELocalFlag.AllowCameraRotate)) {
            m_startingRotation  = RaceManager.CameraController.TouchCamera.CurrentYaw;
        }
        
        if (IsCurrentStepFlagged(EFTUELocalFlag.BackFromTrainingRace)) {
            VerifyPlayerProfileBeforeOpeningCrate();
        }

        if (IsCurrentStepFlagged(EFTUELocalFlag.CrateOpened))
        {
           VerifyPlayerProfileAfterOpeningCrate();
        }
        
        m_shouldControlAudio = m_currentStep.ShouldControlAudio;
        
        // Steps ready at time zero show at once. Delayed ones are shown later by Update.
        if (m_currentStep.IsReadyToShow(m_stepTimer)) {
            ShowCurrentStep();
        }
    }
    
    private void ShowCurrentStep() {
      // Lets Update's auto-skip consider this step from the next frame on.
      IsReadyForNext = true;
      Log($"ShowCurrentStep({m_currentStep.Id})");
      
      m_currentStep.Show();

      bool hasInputBlocker = !string.IsNullOrEmpty(m_currentStep.InputBlockerUITag) ||
                             m_currentStep.InputBlockerDarken ||
                             m_currentStep.BlockEntireScreen;
      bool hasText = m_currentStep.Texts != null && m_currentStep.Texts.Length > 0;
      bool waitsForEvent = m_currentStep.UserHasActionToPerform && m_currentStep.UnblockEvent != MultiplayerEventCode.None;

      m_isStepFullyShown = false;
      // Showing a step grants its local flag, which is what most of the permission properties
      // read.
      m_localFTUEFlags[m_currentStep.LocalFlag] = true;
      if (m_currentStep.LocalFlag == EFTUELocalFlag.WaitForCrateToUnlock)
      {
         EventRouter.Global.RouteEvent(F1EventCode.CurrencyChanged);
      }
      
      // Make sure we have an FTUE UI instance!
      if (m_ftueUIInstance == null) {
         // The UI is created lazily on first use and survives scene loads. Its dialog reports back
         // through OnTextFinishedShowing.
         m_ftueUIInstance = Instantiate(m_UIPrefab);
         DontDestroyOnLoad(m_ftueUIInstance.gameObject);
         m_ftueUIInstance.FTUEDialog.m_OnFinishedShowing.AddListener(OnTextFinishedShowing);
      }
      
      m_ftueUIInstance.InputBlocker.gameObject.SetActive(hasInputBlocker);

      if (waitsForEvent) {
         if (m_eventSubscription != null)
         {
            Debug.LogError($"Disposed of blocking event listener - {m_currentStep.Id}");
            ClearEventSubscription();
         }
         
         // Only one unblock subscription exists at a time. A leftover one is disposed before
         // subscribing to this step's event.
         m_eventSubscription = EventRouter.Global.Subscribe(OnUnblockingEventFired, m_currentStep.UnblockEvent);
      }
      
      m_ftueUIInstance.UpdateCharacterAnim(m_currentStep);
      m_ftueUIInstance.SetStep(m_currentStep);

      // Steps with text or a blocker show the UI and wait. Steps that only wait for an event stay
      // invisible but subscribed. Steps with neither finish at once and advance immediately.
      if (hasText || hasInputBlocker)
      {
         m_ftueUIInstance.Show();
         if (Game.Race != null)
         {
            ZalnoviaScreenManager.ClosePopup(PopupNames.RankingPopup);
         }
         IsStepVisible = true;
      }
      else if (waitsForEvent)
      {
         IsStepVisible = true;
      }
      else {
         IsStepVisible = true;
         OnTextFinishedShowing();
         Next();
      }
   }
   
   // Called for dialogs with text
   private void OnTextFinishedShowing() {
      if (m_currentStep != null) {
         m_currentStep.ShowHUDWidget();

         m_ftueUIInstance.DelayedShowGesture();
         StartCoroutine(MarkStepAsFullyShown());
      }
   }

   /// <summary>
   /// Delays the fully-shown mark by one frame so camera input is not checked on the frame the text
   /// completes.
   /// </summary>
   private IEnumerator MarkStepAsFullyShown() {
      // Update() has already executed this frame at this point, we need to wait an additional frame to actually check
      //for input on the step
      yield return null;
      m_isStepFullyShown = true;
   }

   /// <summary>
   /// keepDialog is passed to the UI so a following step with compatible text can reuse the open
   /// dialog.
   /// </summary>
   private void HideCurrentStep(bool keepDialog) {
      if (m_currentStep == null) {
         return;
      }
      Log($"HideCurrentStep({m_currentStep.Id})");

      m_currentStep.Hide();
      
      if (m_ftueUIInstance != null) {
         m_ftueUIInstance.Hide(keepDialog);
      }
   }

   /// <summary>
   /// Unblocking Events
   /// </summary>
   private void OnUnblockingEventFired(System.Enum enumvalue, object payload) {
       // Clearing first keeps Next from treating the subscription as stray and logging an error.
       ClearEventSubscription();
       
       Next();

       // If the step just loaded waits for the crate to unlock and the first slot's crate is
       // already unlocked, it advances once more instead of waiting.
       if (IsCurrentStepFlagged(EFTUELocalFlag.WaitForCrateToUnlock))
       {
          CrateRecord firstSlotCrate = CrateManager.Get.GetCrateRecordInSlot(0);
          if (firstSlotCrate != null && firstSlotCrate.Unlocked)
          {
             Next();
          }          
       }
   }
   
   /// <summary>
   /// FTUE is finished
   /// </summary>
   private void FinishFTUE() {
      // Jumps progress to the last step. It restores normal race speed, hides the UI with its
      // dialog, grants every earlier step's flag, stops processing and persists the save.
      if (m_config == null) {
         return;
      }
      
      var lastStepId = m_config.GetLastStep().Id;

      if (FakeServer.Race != null)
      {
         FakeServer.Race.SetSpeed(1.0f);
      }

      if (m_ftueUIInstance != null)
      {
         m_ftueUIInstance.Hide(false);
      }

      SetFlagsForStep(lastStepId);
      
      m_isFtueRunning = false;
      ClearEventSubscription();
      m_currentStep = null;
      SaveManager.Current.m_currentFTUEStep = lastStepId;
      SaveManager.Save();
   }

   /// VerifyPlayerProfile*() will perform actions to keep/alter the player's set up (cards, drivers, car setups) during
   /// various steps where a player would normally change it
   public void VerifyPlayerProfileBeforeOpeningCrate()
   {
      // Give a crate to the player before they open it
      CrateManager.Get.AddFTUECrate();
      
      // During FTUE, players can't reset their profile so we need to make sure their profile after the BuyPractice step
      // looks just as they set it up before the FTUE, or fix it if they got a broken setup
      this.EquipDefaultCards();
      
      // Equip default drivers
      this.EquipTestDrivers();
   }
   
   /// <summary>
   /// Unlike the before-crate version, no crate is added here.
   /// </summary>
   private void VerifyPlayerProfileAfterOpeningCrate()
   {
      // During FTUE, players can't reset their profile so we need to make sure their profile after the BuyPractice step
      // looks just as they set it up before the FTUE, or fix it if they got a broken setup
      this.EquipDefaultCards();
      
      // Equip default drivers
      this.EquipTestDrivers();
   }

   /// <summary>
   /// Goes through every default component name except the last two. It grants one copy of any the
   /// player has none of and equips the card from GetComponentCard. Fewer than three defaults means
   /// nothing is equipped.
   /// </summary>
   public void EquipDefaultCards() {
      CardManager cardManager = Game.CardManager;
      string[] defaultComponentsNames = Game.CardManager.GetDefaults();
      for (var i = 0; i < defaultComponentsNames.Length - 2; i++) {
         string componentName = defaultComponentsNames[i];
         ComponentCard defaultComponent = Game.CardManager.GetComponentCard(componentName, 1);
         int amountOfOriginal = cardManager.GetCardRecordAmount(componentName);
         if (amountOfOriginal == 0) {
            cardManager.AddCardsToRecord(componentName, 1);
         }
         Game.PlayeLoadout.SetEquippedComponent(defaultComponent);
      }
   }

   /// <summary>
   /// Copies the serialized tutorial loadout's two drivers into both the save (by GUID) and the
   /// live player loadout.
   /// </summary>
   private void EquipTestDrivers() {
      DriverCard driver1 = m_ftueTeamLoadout.Driver1;
      DriverCard driver2 = m_ftueTeamLoadout.Driver2;
      
      SaveManager.Current.m_driver1Guid = driver1.GUID;
      SaveManager.Current.m_driver2Guid = driver2.GUID;
      
      Game.PlayeLoadout.Driver1 = driver1;
      Game.PlayeLoadout.Driver2 = driver2;
   }
}
