/*
 * Collects a player's first name, last name, date of birth and email for a newsletter opt-in,
 * checks them locally and posts them as JSON. Submit runs ValidateForm, which recolours each
 * field, stores the error count in m_numErrors and shows the first error message. SubmitForm
 * starts only when there are no errors and no request is already running. That coroutine shows a
 * loading popup, sends the POST, waits for it and passes a success flag to SubmitFormCompleted.
 * SubmitFormCompleted closes the loader, clears m_isSubmitting, and then either shows the failure
 * text or swaps the form layout for the success layout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System;
using System.Text;

/// <summary>
/// The input fields take input only between the transition in and the transition out.
/// </summary>
public class UIOptInPopup : ZalnoviaPopupBase<UIOptInPopup.Data>
{
    public class Data : ZalnoviaPopupData
    {
        public Data() : base(LocalisationKeys.None, LocalisationKeys.None) {

        }
    }
    
    [SerializeField]
    public GameObject m_formLayout;
    [SerializeField]
    public GameObject m_successLayout;
    [SerializeField]
    public ZalnoviaText m_firstNameLabel;
    [SerializeField]
    public ZalnoviaImage m_firstNameBG;
    [SerializeField]
    public ZalnoviaInputField m_firstName;
    [SerializeField]
    public ZalnoviaText m_lastNameLabel;
    [SerializeField]
    public ZalnoviaImage m_lastNameBG;
    [SerializeField]
    public ZalnoviaInputField m_lastName;
    [SerializeField]
    public ZalnoviaText m_dobLabel;
    [SerializeField]
    public ZalnoviaInputField m_dayDOB;
    [SerializeField]
    public ZalnoviaImage m_dayBG;
    [SerializeField]
    public ZalnoviaInputField m_monthDOB;
    [SerializeField]
    public ZalnoviaImage m_monthBG;
    [SerializeField]
    public ZalnoviaInputField m_yearDOB;
    [SerializeField]
    public ZalnoviaImage m_yearBG;
    [SerializeField]
    public ZalnoviaText m_emailLabel;
    [SerializeField]
    public ZalnoviaImage m_emailBG;
    [SerializeField]
    public ZalnoviaInputField m_email;
    [SerializeField]
    public ZalnoviaButton m_agreement;
    [SerializeField]
    public GameObject m_agreementTick;
    /// <summary>
    /// ValidateForm swaps each label and background between these colour pairs: the plain colour
    /// when its check passes and the error colour when it fails.
    /// </summary>
    [SerializeField]
    public Color m_headerColor;
    [SerializeField]
    public Color m_headerErrorColor;
    [SerializeField]
    public Color m_inputBackgroundColor;
    [SerializeField]
    public Color m_inputBackgroundErrorColor;
    [SerializeField]
    public GameObject m_error;
    [SerializeField]
    public ZalnoviaTextPro m_errorText;
    [SerializeField]
    public ZalnoviaText m_termsText;

    /// <summary>
    /// Only OnAgreeToTerms flips this flag, and ValidateForm counts one error while it is false.
    /// </summary>
    private bool m_agreedToTerms = false;
    /// <summary>
    /// Holds the error count from the most recent ValidateForm. Submit reads it right after
    /// validating, so it never gates on a stale count.
    /// </summary>
    private int m_numErrors = 0;
    /// <summary>
    /// Stays set for the whole life of a request and is cleared in SubmitFormCompleted, so a second
    /// Submit during a request still validates but sends nothing.
    /// </summary>
    private bool m_isSubmitting = false;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // The fields are enabled as the popup comes in and disabled again once it has fully gone
        // out, so they take no input while the popup is hidden.
        m_firstName.enabled = true;
        m_lastName.enabled = true;
        m_email.enabled = true;
        m_dayDOB.enabled = true;
        m_monthDOB.enabled = true;
        m_yearDOB.enabled = true;
    }

    public override void OnHasTransitionedOut()
    {
        base.OnHasTransitionedOut();

        m_firstName.enabled = false;
        m_lastName.enabled = false;
        m_email.enabled = false;
        m_dayDOB.enabled = false;
        m_monthDOB.enabled = false;
        m_yearDOB.enabled = false;
    }

    public void Submit()
    {
        // Validation always runs first, so pressing submit with bad data recolours the fields and
        // shows the error even though nothing is sent.
        ValidateForm();

        if (m_numErrors == 0 && !m_isSubmitting)
        {
            StartCoroutine(SubmitForm(SubmitFormCompleted));
        }
    }

    public IEnumerator SubmitForm(Action<bool> onComplete)
    {
        m_isSubmitting = true;
        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

        // StartCoroutine runs this body synchronously up to the first yield, so these fields are
        // read in the same frame that ValidateForm accepted them. The parsed numbers lose any
        // padding: day text "07" and month text "3" become 7 and 3, giving year-3-7.
        string DOB = int.Parse(m_yearDOB.text) + "-" + int.Parse(m_monthDOB.text) + "-" + int.Parse(m_dayDOB.text);

        // CaptureDateTime uses server time with millisecond precision. OptIn can be fixed to true
        // because validation refuses to submit until the terms box is ticked.
        var body = new Dictionary<string, System.Object>
        {
          {"CaptureDateTime", Game.ServerTime.ToString("yyyy-MM-dd HH:mm:ss.fff")},
          {"DOB", DOB},
          {"EmailAddress", m_email.text},
          {"OptIn", true},
          {"FirstName", m_firstName.text},
          {"LastName", m_lastName.text},
          {"OptInStatement", "I want to receive the latest information from Example Racing, including relevant news, surveys, offers and promotions"},
          {"Source", "ExampleStudioRacingManager"}
        };

        string formData = MiniJSON.Encode(body);

        Debug.Log("Newsletter data: " + formData);

        // The JSON string is sent as raw UTF-8 bytes under a JSON content type, and the response
        // body is buffered.
        UnityWebRequest request = new UnityWebRequest("https://newsletter-api.example/v1/NewletterSignup", "POST");
        request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(formData));
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY");
        request.SendWebRequest();

        // Polls for completion once per frame, and m_isSubmitting stays set until onComplete runs.
        while (!request.isDone)
        {
            yield return null;
        }

        // Success needs both a 200 status and an empty error string. Any other status, including
        // other 2xx codes, counts as a failure.
        bool wasSuccess = request.responseCode == 200;

        if (!String.IsNullOrEmpty(request.error))
        {
            Debug.LogError("Newsletter signup error: " + request.error);
            wasSuccess = false;
        }

        // Runs once per request, on both success and failure, so the loading popup is always
        // closed.
        onComplete(wasSuccess);
    }

    public void SubmitFormCompleted(bool success)
    {
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
        m_isSubmitting = false;

        if (!success)
        {
            // On failure the form stays visible and m_isSubmitting is already cleared, so Submit
            // can send again. Only the error text is replaced.
            m_errorText.text = Game.Localise(LocalisationKeys.OPTIN_FAIL);
        }
        else
        {
            m_formLayout.SetActive(false);
            m_successLayout.SetActive(true);
        }
    }

    /// <summary>
    /// Recomputes every field's state from scratch on each call. Each failing check adds one to the
    /// count and recolours its controls, and error_msg keeps only the first message found, in the
    /// order first name, last name, date of birth, email, terms.
    /// </summary>
    public void ValidateForm()
    {
        int num_errors = 0;
        string error_msg = null;

        // Validate first name
        string first_name = m_firstName.text;
        if (string.IsNullOrEmpty(first_name))
        {
            m_firstNameLabel.color = m_headerErrorColor;
            m_firstNameBG.color = m_inputBackgroundErrorColor;
            error_msg = Game.Localise(LocalisationKeys.OPTIN_ERROR_FIRSTNAME);
            num_errors++;
        }
        else
        {
            m_firstNameLabel.color = m_headerColor;
            m_firstNameBG.color = m_inputBackgroundColor;
        }

        // Validate last name
        string last_name = this.m_lastName.text;
        if (string.IsNullOrEmpty(last_name))
        {
            m_lastNameLabel.color = m_headerErrorColor;
            m_lastNameBG.color = m_inputBackgroundErrorColor;
            error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_LASTNAME);
            num_errors++;
        }
        else
        {
            m_lastNameLabel.color = m_headerColor;
            m_lastNameBG.color = m_inputBackgroundColor;
        }

        // isError tracks only the date of birth. The three parts are checked independently, so
        // each bad part gets its own error background and its own count.
        bool isError = false;

        string dob_day = this.m_dayDOB.text;
        int day = -1;
        if (int.TryParse(dob_day, out day) && day >= 1 && day <= 31)
        {
            m_dayBG.color = m_inputBackgroundColor;
        }
        else
        {
            isError = true;
            m_dayBG.color = m_inputBackgroundErrorColor;
            num_errors++;
        }

        string dob_month = this.m_monthDOB.text;
        int month = -1;
        if (int.TryParse(dob_month, out month) && month >= 1 && month <= 12)
        {
            m_monthBG.color = m_inputBackgroundColor;
        }
        else
        {
            isError = true;
            m_monthBG.color = m_inputBackgroundErrorColor;
            num_errors++;
        }

        string dob_year = this.m_yearDOB.text;
        int year = -1;
        // The year must lie between 1900 and the current server year, both inclusive.
        if (int.TryParse(dob_year, out year) && year >= 1900 && year <= Game.ServerTime.Year)
        {
            m_yearBG.color = m_inputBackgroundColor;
        }
        else
        {
            isError = true;
            m_yearBG.color = m_inputBackgroundErrorColor;
            num_errors++;
        }

        // A real date is built only when all three parts are in range. A range failure has already
        // counted its errors, so the else branch only picks the message.
        if (!isError)
        {
            // A birth date later than server time minus sixteen years means the player is under
            // sixteen. A birthday exactly sixteen years ago passes because the comparison is
            // strict.
            DateTime now_minus_sixteen = Game.ServerTime.AddYears(-16);
            try
            {
                DateTime dob = new DateTime(year, month, day);
                if (dob > now_minus_sixteen)
                {
                    isError = true;
                    error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_INVALID_AGE);
                    num_errors++;
                }
            }
            catch
            {
                // Reached when every part is in range but the combination is not a real day, such
                // as day 31 with month 2 or 4. The DateTime constructor throws, and one extra
                // error is counted on top of none from the range checks.
                error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_INVALID_DOB);
                isError = true;
                num_errors++;
            }
        }
        else
        {
            error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_INVALID_DOB);
        }

        // The shared DOB label turns to the error colour if any part was out of range, the date
        // didn't exist or the age check failed.
        m_dobLabel.color = (!isError) ? m_headerColor : m_headerErrorColor;

        // Validate email
        string email = this.m_email.text;
        // A case-insensitive match anchored to the whole string. It takes a local part of allowed
        // characters in dot-separated runs, then an @, then one or more domain labels each
        // followed by a dot, then a final label. Labels can't start or end with a hyphen, and an
        // empty string fails.
        bool validEmail = Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);

        if (!validEmail)
        {
            m_emailBG.color = m_inputBackgroundErrorColor;
            m_emailLabel.color = m_headerErrorColor;
            error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_EMAIL);
            num_errors++;
        }
        else
        {
            m_emailBG.color = m_inputBackgroundColor;
            m_emailLabel.color = m_headerColor;
        }

        //Validate terms
        if (!m_agreedToTerms)
        {
            // The terms box has no colour of its own; it only adds an error and possibly the
            // message.
            error_msg = (error_msg != null) ? error_msg : Game.Localise(LocalisationKeys.OPTIN_ERROR_AGREE_TERMS);
            num_errors++;
        }

        // Stores the count for Submit and shows the error panel only when something failed.
        // Otherwise the text is cleared to empty.
        m_numErrors = num_errors;
        m_error.SetActive(num_errors > 0);
        m_errorText.text = (error_msg != null) ? error_msg : string.Empty;
    }

    public void OnAgreeToTerms()
    {
        // Each tap flips the agreement and revalidates, so ticking the box also paints every other
        // empty or invalid field in error colours straight away.
        m_agreedToTerms = !m_agreedToTerms;
        m_agreementTick.SetActive(m_agreedToTerms);
        ValidateForm();
    }
}
