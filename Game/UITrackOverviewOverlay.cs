/*
 * Shows the qualifying weather and localised temperature for the current race. It refreshes them
 * when the overlay is about to appear and again on track-set and qualifying-received events.
 */
using UnityEngine;


public class UITrackOverviewOverlay : ZalnoviaScreenBase
{
	//--- Exposed Fields ----------------------------------

	[Header( "Weather" )]
	[SerializeField] private UIWeatherIndicator m_weather = null;
	[SerializeField] private ZalnoviaTextPro m_temperature = null;
	[SerializeField] private ZalnoviaTextPro m_temperatureSymbol = null;

	//--- Methods -----------------------------------------

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		UpdateTrackInfo();

		SubscribeToEvent( UpdateTrackInfo, F1EventCode.TrackSet );
		SubscribeToEvent( UpdateTrackInfo, MultiplayerEventCode.RaceQualifyingReceived );
	}

	private void UpdateTrackInfo() 
	{
		// Without track data the indicators keep whatever values they showed before.
		F1TrackData track = RaceManager.HasTrackData ? RaceManager.TrackData : null;
		if (track != null)
		{
			m_weather.Weather = Game.Race.QualifyingWeather;

			m_temperature.text = LocalisationUtils.LocaliseTemperature( Game.Race.QualifyingTemperature ).ToString( "N0" );
			m_temperatureSymbol.text = LocalisationUtils.TemperatureSymbol;
		}
	}
}
