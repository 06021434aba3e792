/*
 * Insets a RectTransform by the screen's safe area, turning pixel margins into canvas units by
 * scaling them with the parent CanvasScaler's reference height divided by the screen height. Start
 * computes that scale and applies the padding, and UpdatePadding can be called again later.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class iPhoneXScreenPadding : MonoBehaviour 
{
	public float m_canvasReferenceScale;

	private void Start()
	{
		m_canvasReferenceScale = 1f;

		CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
		if(scaler != null)
		{
			m_canvasReferenceScale = scaler.referenceResolution.y / Screen.height;
		}

		UpdatePadding();
	}

	public void UpdatePadding()
	{
		Rect safeArea = Game.ScreenManager.SafeArea;
		RectTransform rt = GetComponent<RectTransform>();

		// set the top / bottom margins
		Vector2 offsetMin = Vector2.zero;
		Vector2 offsetMax = Vector2.zero;
		
		// calculate the safezone size
		offsetMin.x = safeArea.x * m_canvasReferenceScale;
		offsetMin.y = safeArea.y * m_canvasReferenceScale;
		// Example: with a screen 1125 px wide and a safe area at x 44 that is 1037 px wide, the
		// right inset is 44 px, which becomes -22 at a scale of 0.5.
		offsetMax.x = -(Screen.width - safeArea.width - safeArea.x) * m_canvasReferenceScale;
		offsetMax.y = -(Screen.height - safeArea.height - safeArea.y) * m_canvasReferenceScale;

		// update safezone offsets
		rt.offsetMin = offsetMin;
		rt.offsetMax = offsetMax;
	}
}
