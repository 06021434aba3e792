/*
 * Shows a connection-failure popup with a retry action and an optional cancel action, both
 * supplied through Data. Retry closes the popup and runs the confirm action once both the internet
 * check and the backend report a connection. Otherwise it locks both buttons for the timeout.
 * While transitioned in, the popup also listens to the backend's connection events, so a reconnect
 * succeeds without any tap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UINoNetworkPopup : ZalnoviaPopupBase<UINoNetworkPopup.Data>
{
	#region Data

	public class Data : ZalnoviaPopupData
	{
		public const float k_defaultTimeout = 30.0f;

		public System.Action ConfirmAction;
		public System.Action CancelAction;
		public bool m_isOneButton = false;
		public LocalisationKeys m_retryButtonText = LocalisationKeys.BUTTON_RETRY;
		public LocalisationKeys m_cancelButtonText = LocalisationKeys.GENERAL_BUTTON_CANCEL;
		/// <summary>
		/// Seconds the buttons stay locked after a failed retry; the inspector limits it to 0 to
		/// 30.
		/// </summary>
		[Range(0.0f, k_defaultTimeout)]
		public float m_timeout = k_defaultTimeout;

		public Data(LocalisationKeys title, LocalisationKeys body, System.Action retryAction = null,
			System.Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = retryAction;
			CancelAction = cancelAction;
		}

		public Data (LocalisationKeys title, string body, System.Action retryAction = null, 
			System.Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = retryAction;
			CancelAction = cancelAction;
		}

		public Data (string title, LocalisationKeys body, System.Action retryAction = null,
			System.Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = retryAction;
			CancelAction = cancelAction;
		}

		public Data (string title, string body, System.Action retryAction = null, 
			System.Action cancelAction = null) : base(title, body)
		{
			ConfirmAction = retryAction;
			CancelAction = cancelAction;
		}

		public void SetOneButton(bool isOneButton)
		{
			m_isOneButton = isOneButton;
		}
		
		public void SetTimeout(float timeout)
		{
			m_timeout = timeout;
		}

		public void SetConfirmationText(LocalisationKeys text)
		{
			m_retryButtonText = text;
		}
		
		public void SetCancelText(LocalisationKeys text)
		{
			m_cancelButtonText = text;
		}
	}

	#endregion

	#region Property Bindings

	[SerializeField] ZalnoviaText m_retryText;
	[SerializeField] ZalnoviaButton m_retryButton;
	[SerializeField] public ZalnoviaButton m_cancelButton;
	[SerializeField] ZalnoviaText m_cancelText;
	[SerializeField] public GameObject m_spinner;

	#endregion

	public override void OnBackButton()
	{
		if (m_data != null)
		{
			// In one-button mode no cancel button is shown, so the back button runs the confirm
			// action. Otherwise it runs the cancel action if one is set.
			if (m_data.m_isOneButton && m_data.ConfirmAction != null)
			{
				m_data.ConfirmAction();
			}
			else if (m_data.CancelAction != null)
			{
				m_data.CancelAction();
			}
		}

		base.OnBackButton();
	}

	public override void OnWillTransitionIn()
	{
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
		m_retryButton.interactable = true;
	}

	public override void OnWillTransitionOut()
	{
		// Removes the handler added in OnWillTransitionIn, so the backend singleton stops calling
		// this popup after it leaves.
		ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
	}

	protected override void OnDataReceived(Data popupData)
	{
		base.OnDataReceived(popupData);

		if (m_retryText != null)
		{
			m_retryText.LocalisationKey = popupData.m_retryButtonText;
		}

		bool isOneButton = popupData.m_isOneButton;

		if (m_cancelButton != null)
		{
			m_cancelButton.gameObject.SetActive(!isOneButton);
			m_cancelButton.interactable = true;
			if (!isOneButton && m_cancelText != null)
			{
				m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
			}
		}
	}

	public void Retry()
	{
		bool connected = false;
		connected = ZalnoviaCore.IsInternetAvailable();
		// Both checks must pass; if either fails, the state counts as disconnected.
		connected &= ZalnoviaSingleton<ZalnoviaBackend>.Get.IsConnected;

		if (!connected)
		{
			m_retryButton.interactable = false;
			m_cancelButton.interactable = false;
			StartCoroutine(WaitForInternet());
		}
		else
		{
			ConnectionSuccess();
		}
	}

	private void ConnectionSuccess()
	{
		// Stops the lockout countdown first so it cannot re-enable the buttons after the popup
		// closes.
		StopAllCoroutines();
		Close();
		if (m_data != null && m_data.ConfirmAction != null)
		{
			m_data.ConfirmAction();
		}
	}

	public override void Cancel(UnityEngine.GameObject source)
	{
		base.Cancel(source);

		if (m_data != null && m_data.CancelAction != null)
		{
			m_data.CancelAction();
		}
	}

	private void OnConnectionStateChanged(bool connected)
	{
		if (connected)
		{
			ConnectionSuccess();
		}
	}

	private IEnumerator WaitForInternet()
	{
		float time = m_data == null ? Data.k_defaultTimeout : m_data.m_timeout;

		while (time > 0)
		{
			// fixedDeltaTime is subtracted once per rendered frame. With a fixedDeltaTime of 0.02,
			// the default 30 seconds takes 1500 frames.
			time -= UnityEngine.Time.fixedDeltaTime;
			yield return null;
		}

		// When the countdown ends, the buttons unlock so the player can retry or cancel again.
		m_retryButton.interactable = true;
		m_cancelButton.interactable = true;
	}
}
