/*
 * Fills this object's image in proportion to track wetness, clamped to zero through one, during
 * the race.
 */
using UnityEngine.UI;

public class TrackRainMeter : UpdateDuringRace
{
	private ZalnoviaImage	slider;

	
	private void Awake()
	{
		slider = GetComponent<ZalnoviaImage>();
	}

	protected override void refresh()
	{
		slider.fillAmount = UnityEngine.Mathf.Clamp01(Game.Race.TrackWetness);
	}
}
