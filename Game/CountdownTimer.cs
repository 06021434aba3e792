/*
 * Shows the time left until a target moment on whichever of two text components sits on the same
 * object. It redraws once per real-time second while enabled, and also when a different target is
 * assigned. OnEnable fetches localised unit labels, builds a composite format string for the
 * chosen layout, and starts the repeating coroutine; OnDisable stops it. Each redraw subtracts the
 * server clock from the target and fills the format with the day, hour, minute and second parts of
 * the result.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class CountdownTimer : MonoBehaviour
{
    public enum TimeFormat
    {
        DayHourMinSec,
        HourMinuteSecond,
        HourMinute
    }

    public System.DateTime TargetDate
    {
        get { return m_dateTime; }
        set
        {
            // Assigning the same value skips the redraw; a different value redraws at once instead
            // of waiting for the next tick.
            if (value != m_dateTime)
            {
                m_dateTime = value;
                refreshText();
            }
        }
    }
    [SerializeField] private TimeFormat m_timeFormat = TimeFormat.DayHourMinSec;

    /// <summary>
    /// Starts at the moment of creation, so until a target is set the remaining span is zero or
    /// negative.
    /// </summary>
    private System.DateTime m_dateTime = System.DateTime.UtcNow;
    private string format = string.Empty;
    private string afterFormat;

    /// <summary>
    /// When set, a target that has already passed shows elapsed time as absolute values instead of
    /// zeros.
    /// </summary>
    [SerializeField] private bool m_showAfter;

    private ZalnoviaText text;
    private ZalnoviaTextPro textPro;

    private string m_dayString;
    private string m_hourString;
    private string m_minuteString;
    private string m_secondString;
    
    private void OnEnable()
    {
        m_dayString = Game.Localise(LocalisationKeys.GENERAL_TIME_DAY);
        m_hourString = Game.Localise(LocalisationKeys.GENERAL_TIME_HOUR);
        m_minuteString = Game.Localise(LocalisationKeys.GENERAL_TIME_MINUTE);
        m_secondString = Game.Localise(LocalisationKeys.GENERAL_TIME_SECOND);
        // Must run after the labels are fetched, because the format strings embed them.
        SetTimeFormatStrings();
        StartCoroutine(EverySecond());
    }
    
    private void SetTimeFormatStrings()
    {
        switch (m_timeFormat)
        {
            case TimeFormat.DayHourMinSec:
                // Doubled braces survive interpolation as single braces, leaving placeholders {0}
                // to {3} for the later string.Format call; the TextMeshPro mspace tags give each
                // field a fixed width so the digits do not shift as they change.
                format =
                    $"<mspace=2.8em>{{0}}</mspace><mspace=2.8em>{m_dayString}</mspace> <mspace=2.8em>{{1}}</mspace><mspace=2.8em>{m_hourString}</mspace> <mspace=2.8em>{{2:D2}}</mspace><mspace=4em>{m_minuteString}</mspace> <mspace=2.8em>{{3:D2}}</mspace>{m_secondString}";
                break;
            case TimeFormat.HourMinuteSecond:
                // Omits {0}, and span.Hours is only the hour part (0 to 23), so whole days are
                // dropped: 1 day 2 h 5 min 9 s shows as 2 h 05 min 09 s.
                format =
                    $"<mspace=2.8em>{{1}}</mspace><mspace=2.8em>{m_hourString}</mspace> <mspace=2.8em>{{2:D2}}</mspace><mspace=4em>{m_minuteString}</mspace> <mspace=2.8em>{{3:D2}}</mspace>{m_secondString}";
                break;
            case TimeFormat.HourMinute:
                format =
                    $"<mspace=2.8em>{{1}}</mspace><mspace=2.8em>{m_hourString}</mspace> <mspace=2.8em>{{2:D2}}</mspace><mspace=4em>{m_minuteString}</mspace>";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator EverySecond()
    {
        while (true)
        {
            refreshText();
            // A real-time wait keeps the countdown ticking while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(1);
        }
    }

    private void refreshText()
    {
        // Finds the components on first use; either one may be absent.
        if (text == null && textPro == null)
        {
            text = GetComponent<ZalnoviaText>();
            textPro = GetComponent<ZalnoviaTextPro>();
        }

        var span = TargetDate - Game.ServerTime;

        string str = string.Empty;
        // Example: a target 90,061 seconds ahead gives 1 day, 1 hour, 1 minute, 1 second, and the
        // D2 fields render as 01.
        if (span.TotalMilliseconds > 0)
        {
            str = string.Format(format, span.Days, span.Hours, span.Minutes, span.Seconds);
        }
        else if (m_showAfter)
        {
            str = string.Format(afterFormat ?? format, Math.Abs(span.Days), Math.Abs(span.Hours), Math.Abs(span.Minutes), Math.Abs(span.Seconds));
        }
        else
        {
            // Zero for every field shows 0 for days and hours and 00 for the two-digit fields.
            str = string.Format(format, 0, 0, 0, 0);
        }

        if (text != null) text.text = str;
        if (textPro != null) textPro.text = str;
    }
}
