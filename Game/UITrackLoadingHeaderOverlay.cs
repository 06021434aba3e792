/*
 * Drives the animated header shown while a race loads, moving from matchmaking to a qualifying
 * view and then to tyre selection. OnWillTransitionIn resets the state to Matchmaking. Update
 * polls each frame until the track loading screen is current. ShowQualifying advances the state
 * only once race and track data exist, so it keeps being retried until then. Global event
 * subscriptions made in Start refresh the series, lap count and weather, or show tyre selection,
 * and they last until OnDestroy disposes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UITrackLoadingHeaderOverlay : ZalnoviaScreenBase
{
	//--- Params ------------------------------------------

	private enum EState
	{
		Hidden,
		Matchmaking,
		Qualifying,
		TyreSelection,
	}

	/// <summary>
	/// Weather icon and temperature for one forecast slot; Show reads the race's weather and
	/// temperature at the given index and formats the localised temperature with N0, meaning digit
	/// grouping and no decimals.
	/// </summary>
	[Serializable]
	private struct UIWeather
	{
		[SerializeField] private UIWeatherIndicator m_weatherIndicator;
		[SerializeField] private ZalnoviaTextPro m_temperature;
		[SerializeField] private ZalnoviaTextPro m_temperatureSymbol;

		public void Show( int weatherIndex )
		{
			WeatherType weatherType = Game.Race.GetWeather( weatherIndex );
			int temperature = Game.Race.GetTemperature( weatherIndex );

			m_weatherIndicator.Weather = weatherType;
			m_temperature.text = LocalisationUtils.LocaliseTemperature( temperature ).ToString( "N0" );
			m_temperatureSymbol.text = LocalisationUtils.TemperatureSymbol;
		}
	}


	//--- Exposed Fields ----------------------------------

	[SerializeField] private ZalnoviaAnimatedUI m_animator = null;

	[Header( "Series" )]
	[SerializeField] private GameObject m_seriesParent = null;
	[SerializeField] private ZalnoviaTextPro m_seriesName = null;
	[SerializeField] private ZalnoviaTextPro m_seriesDifficulty = null;
	[SerializeField] private ZalnoviaImage m_seriesImage = null;

	[Header( "Track" )]
	[SerializeField] private GameObject m_trackParent = null;

	[SerializeField] private ZalnoviaTextPro m_lapCount = null;

	[Header( "Weather" )]
	[SerializeField] private UIWeather[] m_weatherRace = null;

	//--- Private Fields ----------------------------------

	private EState m_currentState;

	/// <summary>
	/// Subscriptions on the global router held for the whole life of the object rather than per
	/// transition.
	/// </summary>
	protected List<RouterSubscription> m_persistentSubscribers = new List<RouterSubscription>();

	//--- Methods -----------------------------------------

	protected override void Start()
	{
		base.Start();

		m_persistentSubscribers.Add( EventRouter.Global.Subscribe( UpdateTrackInfo, F1EventCode.TrackSet ) );
		m_persistentSubscribers.Add( EventRouter.Global.Subscribe( UpdateTrackInfo, MultiplayerEventCode.RaceQualifyingReceived ) );
		m_persistentSubscribers.Add( EventRouter.Global.Subscribe( ShowTyreSelection, F1EventCode.QualifyingTyreSelection ) );
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		foreach( var subscriber in m_persistentSubscribers ) {
			subscriber.Dispose();
		}
		m_persistentSubscribers.Clear();
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		m_currentState = EState.Matchmaking;
	}

	public override void RefreshContent( object payload )
	{
		base.RefreshContent( payload );

		UpdateTrackInfo();
	}

	private void Update()
	{
		if( m_currentState == EState.Matchmaking ) {
			if( Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.TrackLoadingScreen ) {
				ShowQualifying();
			}
		}
	}

	public void ShowQualifying()
	{
		if( Game.Race != null ) {
			// During the practice-race tutorial nothing changes and the state stays Matchmaking,
			// so Update keeps calling this each frame.
			if( !Game.FTUE.IsFTUEInPracticeRace ) {
				if( RaceManager.HasTrackData ) {
					UpdateTrackInfo();
					m_animator.SetTrigger( "Qualifying" );
					m_currentState = EState.Qualifying;
				}
			}
		}
	}

	public void ShowTyreSelection()
	{
		if( !Game.FTUE.IsFTUEInPracticeRace ) {
			UpdateTrackInfo();
			m_animator.SetTrigger( "TyreSelection" );
			m_currentState = EState.TyreSelection;
		}
	}

	private void UpdateTrackInfo()
	{
		// The series panel is hidden when there is no series list or no current series.
		Series series = Game.SeriesList?.CurrentSeries;
		if( series != null ) {
			m_seriesParent.SetActive( true );
			m_seriesName.text = series.m_seriesTitle;
			m_seriesDifficulty.text = series.m_seriesDifficulty;
			m_seriesImage.sprite = series.m_seriesPreviewImage;
		} else {
			m_seriesParent.SetActive( false );
		}

		if( Game.Race != null ) {
			if( !Game.FTUE.IsFTUEInPracticeRace ) {
				m_lapCount.text = Game.Race.LapCount.ToString( "N0" );

				// Each entry of m_weatherRace shows the forecast slot with the same index.
				for( int i = 0; i < m_weatherRace.Length; ++i ) {
					m_weatherRace[i].Show( i );
				}
			}
		}
	}
}
