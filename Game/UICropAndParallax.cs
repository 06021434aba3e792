/*
 * Crops the texture shown by an Image or RawImage to fit its rect. It can shift the visible window
 * by the rect's screen position, by device tilt or by fixed offsets to create a parallax effect.
 * Setup caches the components and the canvas size. Whenever the rect has changed, or gyro or
 * animation is on, LateUpdate turns CalculatePosition's normalized offset into a crop rectangle
 * through ModifyImageRect. A RawImage receives a new uvRect, while an Image receives a newly
 * created override sprite that replaces and destroys the previous one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles image cropping for a variety of use cases.
/// </summary>
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class UICropAndParallax : UIBehaviour
{
	/// <summary>
	/// None stops all processing in LateUpdate. Crop uses only the fixed offsets. Parallax also
	/// follows the rect's position on each enabled axis.
	/// </summary>
	public enum CroppingMode
	{
		None = -1,
		Crop,
		Parallax
	}

	[SerializeField]
	private CroppingMode m_mode;

	/// <summary>
	/// Texture pixels trimmed along X, with Y trimmed in proportion. The sign flips the tilt
	/// direction, and in Crop mode a negative value trims nothing.
	/// </summary>
	[SerializeField]
	private float m_amount = 10f;

	[SerializeField]
	private bool m_horizontal = true;

	[SerializeField]
	private bool m_vertical = true;

	[SerializeField]
	private bool m_preserveAspect = true;

	[Range(-1f, 1f)]
	[SerializeField]
	private float m_xOffset;

	[Range(-1f, 1f)]
	[SerializeField]
	private float m_yOffset;

	/// <summary>
	/// At 1, the reference half-size shrinks to 5%, so full displacement is reached within 5% of
	/// the half-canvas.
	/// </summary>
	[Range(0f, 1f)]
	[SerializeField]
	[Tooltip("Increase this value to reach full displacement in a shorter distance. Use this for parallax within a small scroller.")]
	private float m_parallaxBoost;

	[SerializeField]
	private bool m_useGyroscope;

	[SerializeField]
	private bool m_animated;

	[Range(0f, 3f)]
	[SerializeField]
	private float m_xSensitivity = 1f;

	[Range(0f, 3f)]
	[SerializeField]
	private float m_ySensitivity = 1f;

	/// <summary>
	/// Divides unscaled delta time in the tilt Lerp. At 60 fps, 0.2 moves about 8% of the way
	/// toward the new tilt each frame.
	/// </summary>
	[Range(0.01f, 1f)]
	[SerializeField]
	private float m_damping = 0.2f;

	private Canvas m_canvas;

	private RectTransform m_rect;

	private Image m_image;

	private RawImage m_rawImage;

	private Sprite m_sprite;

	private Sprite m_croppedSprite;

	private bool m_isRaw;

	private bool m_isSetup;

	private float m_canvasHalfWidth;

	private float m_canvasHalfHeight;

	/// <summary>
	/// Smoothed tilt, carried from frame to frame.
	/// </summary>
	private Vector3 m_acceleration = Vector3.zero;

	public CroppingMode Mode
	{
		get
		{
			return m_mode;
		}
		set
		{
			m_mode = value;
		}
	}

	protected override void Awake()
	{
		Setup();
		base.Awake();
	}

	/// <summary>
	/// Marks the rect as changed so that LateUpdate recomputes the crop after a resize.
	/// </summary>
	protected override void OnRectTransformDimensionsChange()
	{
		if (m_isSetup)
		{
			m_rect.hasChanged = true;
		}
		base.OnRectTransformDimensionsChange();
	}

	protected override void OnCanvasHierarchyChanged()
	{
		if (m_isSetup && m_canvas != null)
		{
			base.enabled = m_canvas.enabled;
		}
		base.OnCanvasHierarchyChanged();
	}

	/// <summary>
	/// Clears the override before destroying the sprite this component created.
	/// </summary>
	protected override void OnDestroy()
	{
		if (m_image != null)
		{
			m_image.overrideSprite = null;
		}
		DestroySprite(m_croppedSprite);
		m_croppedSprite = null;
		base.OnDestroy();
	}

	/// <summary>
	/// In edit mode Destroy is not allowed, so DestroyImmediate is used instead.
	/// </summary>
	private static void DestroySprite(Sprite sprite)
	{
		if (sprite == null)
		{
			return;
		}
		if (Application.isPlaying)
		{
			Object.Destroy(sprite);
		}
		else
		{
			Object.DestroyImmediate(sprite);
		}
	}

	private void LateUpdate()
	{
		if (m_mode == CroppingMode.None || !m_isSetup || (!m_rect.hasChanged && !m_useGyroscope && !m_animated))
		{
			return;
		}
		m_rect.hasChanged = false;
		if (IsRectValid())
		{
			Vector2 pos = CalculatePosition();
			if (m_isRaw)
			{
				float width = m_rawImage.mainTexture.width;
				float height = m_rawImage.mainTexture.height;
				Rect rect = new Rect(0f, 0f, width, height);
				rect = ModifyImageRect(pos, rect);
				m_rawImage.uvRect = new Rect(rect.x / width, rect.y / height, rect.width / width, rect.height / height);
			}
			else
			{
				m_sprite = m_image.sprite;
				if (m_sprite != null)
				{
					// A new sprite is made on each update. The old one is destroyed only after the
					// override points to the new one.
					Sprite previous = m_croppedSprite;
					m_croppedSprite = Sprite.Create(m_sprite.texture, ModifyImageRect(pos, m_sprite.textureRect), m_sprite.pivot, m_sprite.pixelsPerUnit, 0u, SpriteMeshType.FullRect, Vector4.zero);
					m_image.overrideSprite = m_croppedSprite;
					DestroySprite(previous);
				}
			}
		}
	}

	/// <summary>
	/// Forces a Simple, non-aspect-preserving Image; aspect correction is then done by the crop.
	/// Finding no sprite or no image component leaves m_isSetup false, which keeps LateUpdate idle.
	/// A missing canvas disables the component.
	/// </summary>
	private void Setup()
	{
		if (m_isSetup)
		{
			return;
		}
		m_isSetup = true;
		m_rect = GetComponent<RectTransform>();
		m_image = GetComponent<Image>();
		if (m_image != null)
		{
			m_image.type = Image.Type.Simple;
			m_image.preserveAspect = false;
			m_canvas = m_image.canvas;
			m_sprite = m_image.sprite;
			if (m_sprite == null)
			{
				Debug.LogError("Image has no sprite! Parallax disabled!");
				m_isSetup = false;
			}
		}
		else
		{
			m_rawImage = GetComponent<RawImage>();
			if (m_rawImage != null)
			{
				m_canvas = m_rawImage.canvas;
				m_isRaw = true;
			}
			else
			{
				Debug.LogError("UIParallax requires either an Image, RawImage or derived class!");
				m_isSetup = false;
			}
		}
		if (!m_isSetup)
		{
			return;
		}
		if (m_mode == CroppingMode.None && !m_isRaw)
		{
			m_image.overrideSprite = null;
		}
		m_rect.hasChanged = true;
		if (m_canvas != null)
		{
			base.enabled = m_canvas.enabled;
			m_canvasHalfWidth = m_canvas.pixelRect.width / 2f;
			m_canvasHalfHeight = m_canvas.pixelRect.height / 2f;
		}
		else
		{
			base.enabled = false;
		}
	}

	private bool IsRectValid()
	{
		return m_rect.rect.height > 0f && m_rect.rect.width > 0f;
	}

	/// <summary>
	/// Returns X and Y in [-1, 1]. In Parallax mode each axis is the rect's offset from half the
	/// canvas size, divided by that half-size (shrunk by the boost), plus the fixed offset.
	/// Example: half-width 540, rect at x=810, no boost gives (810-540)/540 = 0.5. Smoothed,
	/// normalized tilt is added afterwards.
	/// </summary>
	private Vector2 CalculatePosition()
	{
		float posX;
		if (m_horizontal && m_mode == CroppingMode.Parallax)
		{
			float canvasHalfWidth = m_canvasHalfWidth * (1f - 0.95f * m_parallaxBoost);
			posX = Mathf.Clamp((m_rect.position.x - m_canvasHalfWidth) / canvasHalfWidth + m_xOffset, -1f, 1f);
		}
		else
		{
			posX = Mathf.Clamp(m_xOffset, -1f, 1f);
		}
		float posY;
		if (m_vertical && m_mode == CroppingMode.Parallax)
		{
			float canvasHalfHeight = m_canvasHalfHeight * (1f - 0.95f * m_parallaxBoost);
			posY = Mathf.Clamp((m_rect.position.y - m_canvasHalfHeight) / canvasHalfHeight + m_yOffset, -1f, 1f);
		}
		else
		{
			posY = Mathf.Clamp(m_yOffset, -1f, 1f);
		}
		if (m_useGyroscope)
		{
			Vector3 tilt = Input.acceleration;
			if (tilt.sqrMagnitude == 0f)
			{
				tilt = Vector3.zero;
			}
			else
			{
				tilt = tilt.normalized;
			}
			m_acceleration = Vector3.Lerp(m_acceleration, tilt, Time.unscaledDeltaTime / m_damping);
			posX = Mathf.Clamp(posX + m_acceleration.x * m_xSensitivity * Mathf.Sign(m_amount), -1f, 1f);
			posY = Mathf.Clamp(posY + m_acceleration.y * m_ySensitivity * Mathf.Sign(m_amount), -1f, 1f);
		}
		return new Vector2(posX, posY);
	}

	/// <summary>
	/// Trims the source rect and places the window by pos: -1 uses the left or bottom slack and +1
	/// the right or top. When aspect is kept, one axis is then narrowed to match the rect. Example:
	/// 1000x500 texture, amount 100, pos 0, square rect: the window is 900x450, scaleX = 0.5, and
	/// the result is 450x450 at (275, 25).
	/// </summary>
	private Rect ModifyImageRect(Vector2 pos, Rect rect)
	{
		float scaleX = 1f;
		float scaleY = 1f;
		float trim = Mathf.Abs(m_amount);
		if (m_mode == CroppingMode.Crop && m_amount < 0f)
		{
			trim = 0f;
		}
		if (Mathf.Abs(trim) > rect.width)
		{
			trim = rect.width * Mathf.Sign(m_amount);
		}
		else if (Mathf.Abs(trim) > rect.height)
		{
			trim = rect.height * Mathf.Sign(m_amount);
		}
		float trimX = trim;
		float trimY = trim * rect.height / rect.width;
		if (m_preserveAspect || m_mode == CroppingMode.Crop)
		{
			float rectAspect = m_rect.rect.height / m_rect.rect.width;
			float textureAspect = rect.height / rect.width;
			if (rectAspect < textureAspect)
			{
				scaleY = rectAspect / textureAspect;
			}
			else if (1f / rectAspect < 1f / textureAspect)
			{
				scaleX = 1f / rectAspect / (1f / textureAspect);
			}
		}
		float cropX = rect.x + trimX / 2f + pos.x * trimX / 2f;
		float cropY = rect.y + trimY / 2f + pos.y * trimY / 2f;
		float cropWidth = rect.width - trimX;
		float cropHeight = rect.height - trimY;
		if (scaleY < 1f)
		{
			cropY += cropHeight * (1f - scaleY) * pos.y * 0.5f;
		}
		if (scaleX < 1f)
		{
			cropX += cropWidth * (1f - scaleX) * pos.x * 0.5f;
		}
		// Keeps at least one pixel on each axis so the resulting rect never collapses.
		if (cropWidth < 1f)
		{
			cropWidth = 1f;
		}
		if (cropHeight < 1f)
		{
			cropHeight = 1f;
		}
		return new Rect(cropX + cropWidth * (1f - scaleX) * 0.5f, cropY + cropHeight * (1f - scaleY) * 0.5f, cropWidth * scaleX, cropHeight * scaleY);
	}
}
