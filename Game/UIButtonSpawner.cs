/*
 * Wraps a button prefab that is created under this object at runtime. The Inspector picks one of
 * five prefab styles, a label source, a click sound and a click action, and Spawn copies these
 * onto the new button. Spawning happens in Awake when m_spawnType is Awake. With any other value,
 * the first use of Button, the text setter or SetupPurchase creates the button through
 * VerifyInstance. Prefabs are loaded from Resources once per style and cached in static fields
 * that every spawner shares. Outside play mode Spawn returns at once, so no button is created in
 * the editor.
 */
using P31.Utilities;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIButtonSpawner : MonoBehaviour
{
	public enum ESpawnType
	{
		Awake,
		Start,
		Manual
	}

	public enum EButtonType
	{
		Normal,
		Confirm,
		Purchase,
		Back,
		Inactive
	}

	private const string kNormalButtonPrefabPath = "Buttons/Button - Normal";

	private const string kConfirmButtonPrefabPath = "Buttons/Button - Confirm";

	private const string kPurchaseButtonPrefabPath = "Buttons/Button - Purchase";

	private const string kBackButtonPrefabPath = "Buttons/Button - Back";

	private const string kInactiveButtonPrefabPath = "Buttons/Button - Inactive";

	/// <summary>
	/// Prefab cache filled lazily by GetButtonPrefab and shared by all instances; a null entry
	/// means that style has not been loaded yet.
	/// </summary>
	private static GameObject PrefabNormal;

	private static GameObject PrefabConfirm;

	private static GameObject PrefabPurchase;

	private static GameObject PrefabBack;

	private static GameObject PrefabInactive;

	[SerializeField]
	private ESpawnType m_spawnType;

	[SerializeField]
	private EButtonType m_buttonType;

	[SerializeField]
	[Header("Button Configuration")]
	[FormerlySerializedAs("LocalisationKey")]
	private LocalisationKeysClass m_localisationKey;

	public LocalisationKeys LocalisationKey => m_localisationKey.Value;

	[SerializeField]
	private bool m_clearChildrenOnSpawn = true;

	[SerializeField]
	private bool m_interactable = true;

	[SerializeField]
	private ScreenNamesClass m_targetScreen;

	[SerializeField]
	private PopupNamesClass m_targetPopup;

	[SerializeField]
	[Multiline]
	private string m_text = string.Empty;

	[SerializeField]
	private SoundClipNamesClass m_onClickSound = new SoundClipNamesClass(SoundClipNames.None);

	[SerializeField]
	private ButtonActionTypeClass m_actionType = new ButtonActionTypeClass();

	[SerializeField]
	private Button.ButtonClickedEvent m_customEvents;

	/// <summary>
	/// Stays null until Spawn succeeds; VerifyInstance checks it to decide whether a button still
	/// has to be created.
	/// </summary>
	private ZalnoviaButton m_button;

	private ZalnoviaTextPro m_label;

	private static Texture2D m_textureNormal;

	private static Texture2D m_textureConfirm;

	private static Texture2D m_texturePurchase;

	private static Texture2D m_textureBack;

	private static Texture2D m_textureInactive;

	public ZalnoviaButton Button
	{
		get
		{
			VerifyInstance();
			return m_button;
		}
	}

	/// <summary>
	/// The getter returns the text set in the Inspector, not what the label currently shows. The
	/// setter writes only to the spawned label, leaves m_text unchanged, and does nothing if the
	/// prefab has no label.
	/// </summary>
	public string text
	{
		get
		{
			return m_text;
		}
		set
		{
			VerifyInstance();
			if (m_label != null)
			{
				m_label.text = value;
			}
		}
	}

	private void Awake()
	{
		if (m_spawnType == ESpawnType.Awake)
		{
			VerifyInstance();
		}
	}

	public void SetupPurchase(StoreItem storeItem)
	{
		// The store price is rounded to a whole number before it is formatted.
		SetupPurchase(Mathf.RoundToInt(storeItem.Price), storeItem.IsPriceHardCurrency);
	}

	/// <summary>
	/// Builds the label from three parts: the localised key (or m_text when the key is NONE), a
	/// sprite tag picked by currency (0 for soft, 1 for hard), and the price with group separators.
	/// For example, price 1500 in hard currency with base text X gives "X &lt;sprite=1&gt;1,500"
	/// under a culture that groups digits with commas.
	/// </summary>
	public void SetupPurchase(int price, bool isHardCurrency)
	{
		VerifyInstance();
		int spriteIndex = !isHardCurrency ? 0 : 1;
		string buttonText = m_localisationKey.Value == LocalisationKeys.NONE ? m_text : Game.Localise(m_localisationKey.Value);
		text = string.Format("{0} <sprite={1}>{2}", buttonText, spriteIndex, price.ToString("N0"));
	}

	/// <summary>
	/// Returns the cached prefab for m_buttonType and loads it from Resources on the first request.
	/// It returns null if the asset is not found or the type matches no branch.
	/// </summary>
	private GameObject GetButtonPrefab()
	{
		GameObject prefab = null;
		if (m_buttonType == EButtonType.Normal)
		{
			if (PrefabNormal == null)
			{
				PrefabNormal = Resources.Load<GameObject>("Buttons/Button - Normal");
			}
			prefab = PrefabNormal;
		}
		else if (m_buttonType == EButtonType.Confirm)
		{
			if (PrefabConfirm == null)
			{
				PrefabConfirm = Resources.Load<GameObject>("Buttons/Button - Confirm");
			}
			prefab = PrefabConfirm;
		}
		else if (m_buttonType == EButtonType.Purchase)
		{
			if (PrefabPurchase == null)
			{
				PrefabPurchase = Resources.Load<GameObject>("Buttons/Button - Purchase");
			}
			prefab = PrefabPurchase;
		}
		else if (m_buttonType == EButtonType.Back)
		{
			if (PrefabBack == null)
			{
				PrefabBack = Resources.Load<GameObject>("Buttons/Button - Back");
			}
			prefab = PrefabBack;
		}
		else if (m_buttonType == EButtonType.Inactive)
		{
			if (PrefabInactive == null)
			{
				PrefabInactive = Resources.Load<GameObject>("Buttons/Button - Inactive");
			}
			prefab = PrefabInactive;
		}
		return prefab;
	}

	private void Spawn()
	{
		// The component also runs in edit mode, so spawning is limited to play mode here.
		if (!Application.isPlaying)
		{
			return;
		}
		GameObject buttonPrefab = GetButtonPrefab();
		if (buttonPrefab == null)
		{
			Debug.LogError("No button prefab found for type: " + m_buttonType, base.gameObject);
			return;
		}
		if (m_clearChildrenOnSpawn)
		{
			// DestroyImmediate is required in this loop. Destroy is deferred to the end of the
			// frame, so childCount would never drop and the loop would never end.
			while (base.transform.childCount > 0)
			{
				UnityEngine.Object.DestroyImmediate(base.transform.GetChild(0).gameObject);
			}
		}
		GameObject buttonObject = UnityEngine.Object.Instantiate(buttonPrefab, base.transform);
		m_button = buttonObject.GetComponent<ZalnoviaButton>();
		// Forces the instance active whatever state the prefab was saved in.
		buttonObject.SetActive(value: true);
		m_button.SetAction(m_actionType, m_targetScreen, m_targetPopup, m_customEvents);
		m_button.interactable = m_interactable;
		m_label = buttonObject.GetComponentInChildren<ZalnoviaTextPro>();
		// A localisation key takes priority over m_text. Plain text is applied only when no key is
		// set and the text is non-empty; otherwise the prefab's own label text stays.
		if (m_localisationKey.Value != LocalisationKeys.NONE)
		{
			text = Game.Localise(m_localisationKey.Value);
			if (m_label != null)
			{
				m_label.IsLocalised = false;
			}
		}
		else if (!string.IsNullOrEmpty(m_text))
		{
			text = m_text;
		}
		// When None is selected, the prefab's own click sound is left in place.
		if (m_onClickSound.Value != SoundClipNames.None)
		{
			m_button.OnClickSound = m_onClickSound.Value;
		}
		// Zero offsets put the button's edges on its anchors, so its size inside this object comes
		// from the anchor setup in the prefab.
		RectTransform rectTransform = buttonObject.GetComponent<RectTransform>();
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
		rectTransform.anchoredPosition = Vector3.zero;
	}

	/// <summary>
	/// Single point of lazy creation: it spawns only while no button exists, so repeated calls cost
	/// little. In edit mode m_button stays null.
	/// </summary>
	private void VerifyInstance()
	{
		if (m_button == null)
		{
			Spawn();
		}
	}
}
