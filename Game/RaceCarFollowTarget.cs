/*
 * Exposes the most recently awakened instance as a static Instance; any instance's OnDestroy
 * clears it.
 */
using UnityEngine;

public class RaceCarFollowTarget : MonoBehaviour
{
	public static RaceCarFollowTarget Instance;

	public static bool HasInstance => Instance != null;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}
}
