/*
 * Fills the HUD weather panel: current weather name and colour, forecast icons, a countdown to the
 * next weather change, temperature in the chosen units and track wetness. Transition in subscribes
 * to widget-toggle, unit and weather-change events, hides the leaderboard and pause controls in
 * the FTUE practice race, and starts UpdateRace every half second. Transition out stops the repeat
 * and removes the weather handler.
 */
using System;
using QuaroLia;
using UnityEngine;

public class UIRaceHUDWeatherOverlay : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("Buttons")]
    private GameObject m_pauseButton;

    [SerializeField]
    private ZalnoviaAnimatedUI m_leaderboardWidget;

    [SerializeField]
    private ZalnoviaAnimatedUI m_weatherAnimator;

    [SerializeField]
    [Header("Weather")]
    private ZalnoviaTextPro m_currentWeatherName;

    [SerializeField]
    private ZalnoviaTextPro m_temperature;

    [SerializeField]
    private ZalnoviaTextPro m_temperatureSymbol;

    [SerializeField]
    private ZalnoviaTextPro m_wetness;

    [SerializeField]
    private ZalnoviaText m_weatherProgressBar;

    [SerializeField]
    [Tooltip("Current weather is first in this list, 2 and 3 are the forecast")]
    private UIWeatherIndicator[] m_forecastIcons;

    /// <summary>
    /// Receives the wetness percentage, as an integer, in slot {0}.
    /// </summary>
    [SerializeField]
    private string m_wetnessFormat = "{0}";

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        SubscribeToEvent(OnToggleWidgetEvent, ZalnoviaUIEventCode.ToggleHUDWidget);
        SubscribeToEvent(OnTemperatureUnitsChanged, F1EventCode.TemperatureUnitsChanged);
        m_temperatureSymbol.text = LocalisationUtils.TemperatureSymbol;

        Game.Race.OnWeatherChanged += OnWeatherChanged;

        bool isFTUE = Game.FTUE.IsFTUEInPracticeRace;
        ToggleLeaderboardButton(!isFTUE);

        m_pauseButton.SetActive(!isFTUE);

        displayForecast();
        UpdateRace();
        InvokeRepeating("UpdateRace", 0.0f, 0.5f);
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();
        if(Game.Race != null)
        {
            Game.Race.OnWeatherChanged -= OnWeatherChanged;
        }
        
        CancelInvoke("UpdateRace");
    }

    private void OnTemperatureUnitsChanged()
    {
        m_temperatureSymbol.text = LocalisationUtils.TemperatureSymbol;
        UpdateRace();
    }

    private void UpdateRace()
    {
        // With no race mode, the repeat cancels itself and the panel stops reading Game.Race.
        if(Game.RaceMode == RaceMode.Unknown)
        {
            CancelInvoke("UpdateRace");
            return;
        }

        // Negative time is clamped to zero. For 125.7 seconds this gives 2 minutes and 5 whole
        // seconds, shown as "2:05".
        float seconds = UnityEngine.Mathf.Max(Game.Race.TimeToNextWeather, 0.0f);
        int minutes = UnityEngine.Mathf.FloorToInt(seconds / 60.0f);
        int remainingSeconds = UnityEngine.Mathf.FloorToInt(seconds % 60.0f); 
        m_weatherProgressBar.text = string.Format("{0}:{1:D2}", minutes, remainingSeconds);
        m_temperature.text = LocalisationUtils.LocaliseTemperature(Game.Race.Temperature).ToString("N0");

        // Wetness is scaled to a percentage and rounded, so 0.456 becomes 46.
        m_wetness.text = string.Format(m_wetnessFormat, UnityEngine.Mathf.RoundToInt(Game.Race.TrackWetness * 100.0f));
    }

    private void OnToggleWidgetEvent(Enum enumvalue, object parameter)
    {
        // The payload is an object array of widget type and on/off flag; only the leaderboard
        // button is handled.
        var widgetAndValue = (object[])parameter;
        var widgetType = (UIRaceScreen.EWidgetType)widgetAndValue[0];
        var isOn = (bool)widgetAndValue[1];

        if(widgetType == UIRaceScreen.EWidgetType.LeaderboardButton)
        {
            ToggleLeaderboardButton(isOn);
        }
    }

    private void ToggleLeaderboardButton(bool isOn)
    {
        m_leaderboardWidget.SetBool("Visible", isOn);
    }

    private void OnWeatherChanged(WeatherType weather)
    {
        displayForecast();

        // Changes in the first second of race time refresh the icons without playing the
        // NextWeather animation.
        if (Game.Race.RaceTime > 1.0f)
        {
            m_weatherAnimator.SetTrigger("NextWeather");
        }
    }

    private void displayForecast()
    {
        // Icon i shows Game.Race.GetWeather(i); icon 0 is the current weather and also sets the
        // name text and its palette colour.
        for(int i = 0; i < m_forecastIcons.Length; ++i)
        {
            WeatherType weather = Game.Race.GetWeather(i);
            m_forecastIcons[i].Weather = weather;

            if (i == 0)
            {
                m_currentWeatherName.color = Game.Palette.WeatherColor(weather);
                m_currentWeatherName.text = LocalisationUtils.LocaliseWeather(weather);
            }
        }
    }
}
