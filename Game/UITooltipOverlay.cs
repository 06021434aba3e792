/*
 * Places a tooltip frame beside a screen rectangle, fills its title and body with hard-wrapped
 * text, and closes it a set time after the mouse is released. RefreshContent unpacks the payload
 * into the input fields and calls SetData. SetData puts the tip anchor on one edge of the
 * rectangle and mirrors the frame along the m_type axis, Y for Vertical and X for Horizontal. It
 * then either flips at once or schedules CheckLayout for the end of the frame. CheckLayout slides
 * the frame along the other axis to keep it on the canvas and may flip it; each flip goes through
 * AutoFlip back into SetData, and m_autoFlipped allows one automatic flip per payload. Update runs
 * the close timer that SetData restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


public class UITooltipOverlay : ZalnoviaScreenBase
{
	//--- Params ------------------------------------------

	[SerializeField] protected ZalnoviaScrollRect.ScrollerType m_type = ZalnoviaScrollRect.ScrollerType.Vertical;
	/// <summary>
	/// Seconds the tooltip stays open after the mouse button is released, plus the payload's delay;
	/// zero or less turns automatic closing off.
	/// </summary>
	[SerializeField] protected float m_duration = 0.5f;
	/// <summary>
	/// Margin kept between the frame and the screen edges; CheckLayout multiplies it by the canvas
	/// scale.
	/// </summary>
	[SerializeField] protected float m_padding = 10f;
	[Tooltip("This forces the text to wrap if it exceeds this width. NOTE: This may break rich text!")]
	[SerializeField] protected float m_maxWidth = 300f;

	//--- Exposed Fields ----------------------------------

	[SerializeField] protected Text m_title;
	[SerializeField] protected Text m_body;
	[SerializeField] protected RectTransform m_tipAnchor;
	[SerializeField] protected RectTransform m_frame;

	//--- Private Fields ----------------------------------

	private float m_startTime = 0f;
	/// <summary>
	/// Stays false while the mouse button may still be held; Update sets it once the button is seen
	/// up, and from then on the start time stops moving.
	/// </summary>
	private bool m_countdown = false;
	private Canvas m_canvas = null;
	/// <summary>
	/// Pending end-of-frame layout check, kept so a later SetData can stop it before starting a new
	/// one.
	/// </summary>
	private IEnumerator m_coroutine = null;
	/// <summary>
	/// Set once an automatic flip has happened for the current payload; RefreshContent clears it.
	/// </summary>
	private bool m_autoFlipped = false;
	/// <summary>
	/// Frame anchored position and pivot captured in Awake, used as the unflipped baseline each
	/// time the frame is mirrored or shifted.
	/// </summary>
	private Vector2 m_framePos = Vector2.zero;
	private Vector2 m_framePivot = new Vector2( .5f, 1f );

	//--- Inputs ------------------------------------------

	private string m_bodyInput;
	private string m_titleInput;
	private bool m_flipInput;
	private Rect m_rtPosInput;
	private float m_delayInput;

	//--- Methods -----------------------------------------

	protected override void Awake()
	{
		if( m_frame != null ) {
			m_framePos = new Vector2( m_frame.anchoredPosition.x, m_frame.anchoredPosition.y );
			m_framePivot = new Vector2( m_frame.pivot.x, m_frame.pivot.y );
		}
		base.Awake();
	}

	private void Update()
	{
		// While mouse button 0 is held and the countdown has not begun, the start time keeps
		// moving forward, so the timer only runs from the release. Example: duration 0.5 and delay
		// 1 close the tooltip 1.5 seconds after release.
		if( IsOpen && m_duration > 0f ) {
			if( m_countdown == false ) {
				if( Input.GetMouseButton( 0 ) ) {
					m_startTime = Time.unscaledTime;
				} else {
					m_countdown = true;
				}
			}

			if( Time.unscaledTime > m_startTime + m_duration + m_delayInput ) {
				Close();
			}
		}
	}

	public override void RefreshContent( object payload )
	{
		if( payload != null && payload.GetType().IsArray ) {
			// Expected entries are screen rect, title, body, flip flag and delay in seconds; an
			// entry of another type makes its cast throw, and arrays with fewer than five entries
			// leave the tooltip as it was.
			object[] objs = (object[])payload;
			if( objs.Length >= 5 ) {
				m_rtPosInput = (Rect)objs[0];
				m_titleInput = (string)objs[1];
				m_bodyInput = (string)objs[2];
				m_flipInput = (bool)objs[3];
				m_delayInput = (float)objs[4];

				// Clearing the flag permits one automatic flip for this new content.
				m_autoFlipped = false;
				SetData();
			}
		}
		base.RefreshContent( payload );
	}

	//--- Privates ----------------------------------------

	private void SetData()
	{
		Rect rtPos = m_rtPosInput;
		string title = m_titleInput;
		string body = m_bodyInput;
		bool flip = m_flipInput;

		Vector3 screenPos = Vector3.zero;
		// Picks the point the tip points at. Example: a rect at x 100, y 200, width 50, height 40
		// gives (125, 200) in Vertical, or (125, 240) when flipped; Horizontal gives (150, 220),
		// or (100, 220) when flipped.
		switch( m_type ) {
			case ZalnoviaScrollRect.ScrollerType.Vertical: {
				screenPos.x = ( rtPos.x + ( rtPos.width * 0.5f ) );
				screenPos.y = ( rtPos.y + ( flip == false ? 0f : rtPos.height ) );
			} break;
			case ZalnoviaScrollRect.ScrollerType.Horizontal: {
				screenPos.x = ( rtPos.x + ( flip == false ? rtPos.width : 0f ) );
				screenPos.y = ( rtPos.y + ( rtPos.height * 0.5f ) );
			} break;
		}

		if( m_title != null ) {
			// Empty or null text disables the Text component, though the string is still assigned.
			m_title.enabled = string.IsNullOrEmpty( title ) == false;
			m_title.text = ApplyWrapping( title, m_maxWidth, m_title );
		}

		if( m_body != null ) {
			m_body.enabled = string.IsNullOrEmpty( body ) == false;
			m_body.text = ApplyWrapping( body, m_maxWidth, m_body );
		}

		if( m_tipAnchor != null ) {
			m_tipAnchor.position = screenPos;
		}

		if( m_frame != null && m_tipAnchor != null ) {
			switch( m_type ) {
				case ZalnoviaScrollRect.ScrollerType.Vertical: {
					// A negative scale mirrors frame and tip across the anchor; the pivot on that
					// axis is mirrored too, so a stored pivot y of 1 becomes 0, and that axis's
					// position is restored from the stored baseline.
					m_frame.localScale = new Vector3( 1f, flip == false ? 1f : -1f, 1f );
					m_tipAnchor.localScale = new Vector3( 1f, flip == false ? 1f : -1f, 1f );

					m_frame.anchoredPosition = new Vector2( m_frame.anchoredPosition.x, m_framePos.y );
					m_frame.pivot = new Vector2( m_frame.pivot.x, flip == false ? m_framePivot.y : 1f - m_framePivot.y );
				} break;
				case ZalnoviaScrollRect.ScrollerType.Horizontal: {
					m_frame.localScale = new Vector3( flip == false ? 1f : -1f, 1f, 1f );
					m_tipAnchor.localScale = new Vector3( flip == false ? 1f : -1f, 1f, 1f );

					m_frame.anchoredPosition = new Vector2( m_framePos.x, m_frame.anchoredPosition.y );
					m_frame.pivot = new Vector2( flip == false ? m_framePivot.x : 1f - m_framePivot.x, m_framePivot.y );
				} break;
			}

			// This first check uses raw screen pixels with scale 1 and only the main axis; it is
			// skipped after an automatic flip so the flipped layout is not flipped straight back.
			bool objectIsOverflowingBounds = false;
			if( m_autoFlipped == false ) {
				float width = Screen.width;
				float height = Screen.height;
				float scale = 1f;

				Vector3[] corners = new Vector3[4];
				float minX = float.MaxValue;
				float maxX = float.MinValue;
				float minY = float.MaxValue;
				float maxY = float.MinValue;
				// Bounding box taken from the frame's four world corners.
				m_frame.GetWorldCorners( corners );
				for( int i = 0; i < corners.Length; ++i ) {
					float x = corners[i].x;
					float y = corners[i].y;
					if( x > maxX ) {
						maxX = x;
					}
					if( x < minX ) {
						minX = x;
					}
					if( y > maxY ) {
						maxY = y;
					}
					if( y < minY ) {
						minY = y;
					}
				}

				switch( m_type ) {
					case ZalnoviaScrollRect.ScrollerType.Vertical: {
						if( minY < ( m_padding * scale ) ) {
							objectIsOverflowingBounds = true;
						} else if( maxY > ( height - ( m_padding * scale ) ) ) {
							objectIsOverflowingBounds = true;
						}
					} break;
					case ZalnoviaScrollRect.ScrollerType.Horizontal: {
						if( minX < ( m_padding * scale ) ) {
							objectIsOverflowingBounds = true;
						} else if( maxX > ( width - ( m_padding * scale ) ) ) {
							objectIsOverflowingBounds = true;
						}
					} break;
				}
			}

			// AutoFlip runs SetData again, which schedules the layout check and restarts the
			// timer, so this call returns early.
			if( objectIsOverflowingBounds == true ) {
				AutoFlip();
				return;
			} else {
				if( m_coroutine != null ) {
					StopCoroutine( m_coroutine );
				}
				// Waiting for the end of the frame means CheckLayout reads the corners after the
				// new text and scale have gone through this frame's UI update.
				m_coroutine = TriggerAtEndOfFrame( CheckLayout );
				StartCoroutine( m_coroutine );
			}
		}

		// Restarts the close timer; the countdown stays off until Update sees the mouse button up.
		m_countdown = false;
		m_startTime = Time.unscaledTime;
	}

	/// <summary>
	/// Measures against the first canvas's scaled size, or the screen when no canvas is found.
	/// Nudges the frame along the cross axis to stay inside the padding. Flips if the main axis
	/// still overflows and no automatic flip has happened yet.
	/// </summary>
	private void CheckLayout()
	{
		float width = Screen.width;
		float height = Screen.height;
		float scale = 1f;

		if( m_canvas == null ) {
			if( Canvases.Length > 0 ) {
				m_canvas = Canvases[0];
			}
		}
		if( m_canvas != null ) {
			RectTransform canvasRT = m_canvas.GetComponent<RectTransform>();
			scale = canvasRT.localScale.x;
			width = canvasRT.sizeDelta.x * scale;
			height = canvasRT.sizeDelta.y * scale;
		}

		// Clears any cross-axis shift left by an earlier check before measuring.
		m_frame.anchoredPosition = new Vector2( m_framePos.x, m_framePos.y );

		Vector3[] corners = new Vector3[4];
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		float minY = float.MaxValue;
		float maxY = float.MinValue;
		m_frame.GetWorldCorners( corners );
		for( int i = 0; i < corners.Length; ++i ) {
			float x = corners[i].x;
			float y = corners[i].y;
			if( x > maxX ) {
				maxX = x;
			}
			if( x < minX ) {
				minX = x;
			}
			if( y > maxY ) {
				maxY = y;
			}
			if( y < minY ) {
				minY = y;
			}
		}

		bool objectIsOverflowingBounds = false;
		switch( m_type ) {
			case ZalnoviaScrollRect.ScrollerType.Vertical: {
				// Example: padding 10, scale 2 and minX -20 fall below the 20-pixel margin, so x
				// becomes -(-20 / 2) + 10 = 20 canvas units.
				if( minX < ( m_padding * scale ) ) {
					m_frame.anchoredPosition = new Vector2( -( minX / scale ) + m_padding, m_framePos.y );
				} else if( maxX > ( width - ( m_padding * scale ) ) ) {
					m_frame.anchoredPosition = new Vector2( ( width - maxX ) / scale - m_padding, m_framePos.y );
				}

				if( minY < ( m_padding * scale ) ) {
					objectIsOverflowingBounds = true;
				} else if( maxY > ( height - ( m_padding * scale ) ) ) {
					objectIsOverflowingBounds = true;
				}
			} break;
			case ZalnoviaScrollRect.ScrollerType.Horizontal: {
				if( minY < ( m_padding * scale ) ) {
					m_frame.anchoredPosition = new Vector2( m_framePos.x, -( minY / scale ) + m_padding );
				} else if( maxY > ( height - ( m_padding * scale ) ) ) {
					m_frame.anchoredPosition = new Vector2( m_framePos.x, ( height - maxY ) / scale - m_padding );
				}

				if( minX < ( m_padding * scale ) ) {
					objectIsOverflowingBounds = true;
				} else if( maxX > ( width - ( m_padding * scale ) ) ) {
					objectIsOverflowingBounds = true;
				}
			} break;
		}

		// A main-axis overflow found here gets the one automatic flip only if SetData's own check
		// has not already used it.
		if( objectIsOverflowingBounds == true && m_autoFlipped == false ) {
			AutoFlip();
		}
	}

	private void AutoFlip()
	{
		m_flipInput = !m_flipInput;
		m_autoFlipped = true;
		SetData();
	}

	/// <summary>
	/// Waits until the end of the current frame, then invokes the callback if one was given.
	/// </summary>
	private IEnumerator TriggerAtEndOfFrame( Action callback )
	{
		yield return new WaitForEndOfFrame();
		if( callback != null ) {
			callback();
		}
	}

	/// <summary>
	/// Hard-wraps a single-paragraph string at maxWidth. A TextGenerator set up like the target
	/// Text reports where each line starts, and a newline is inserted at each start. Strings that
	/// are empty, already hold a newline, or fit on one line come back unchanged.
	/// </summary>
	private static string ApplyWrapping( string str, float maxWidth, Text textComponent )
	{
		if( string.IsNullOrEmpty( str ) == false && maxWidth > 0f && str.Contains( "\n" ) == false ) {
			TextGenerator generator = new TextGenerator();
			Vector2 extents = new Vector2( maxWidth, float.MaxValue );
			generator.Populate( str, textComponent.GetGenerationSettings( extents ) );
			if( generator.lineCount > 1 ) {
				UILineInfo[] lines = generator.GetLinesArray();
				StringBuilder sb = new StringBuilder();
				int start = 0;
				for( int i = 1; i < generator.lineCount; ++i ) {
					int newStart = lines[i].startCharIdx;
					int length = newStart - start;
					// A single space just before a break is dropped. Example: 'Tap to boost now'
					// breaking at index 13 becomes 'Tap to boost' and 'now' joined by a newline.
					if( str[newStart - 1] == ' ' ) {
						--length;
					}
					sb.Append( str.Substring( start, length ) );
					if( i < generator.lineCount ) {
						sb.Append( "\n" );
					}
					start = newStart;
				}
				sb.Append( str.Substring( start, str.Length - start ) );
				str = sb.ToString();
			}
		}
		return str;
	}
}
