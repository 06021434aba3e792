/*
 * Tells screen navigation which screen to open, with an optional payload object and a direction
 * that defaults to forward.
 */
using UnityEngine;

public class EventPayloadGoToScreen
{
	public ScreenNames  m_target;
	public object       m_payload;
	public bool         m_isForward = true;

	public EventPayloadGoToScreen(ScreenNames target, object payload = null, bool isForward = true)
	{
		m_target = target;
		m_payload = payload;
		m_isForward = isForward;
	}
}
