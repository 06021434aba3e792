/*
 * Holds the settings for a local race: stat multipliers, custom rules, a track pool, a rival flag
 * and team loadouts. GetCarStats gets the stats for the loadouts and then scales each entry by the
 * multipliers for its group.
 */
using System.Linq;
using QuaroLia;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu]
public class LocalRaceConfig : ScriptableObject
{
	[Header("Stats Modifiers")]
	[Tooltip("Modify all the Player Driver stats by this value")]
	public float m_playerDriverStatsModifier = 1f;
	[Tooltip("Modify all the Player Component stats by this value")]
	public float m_playerComponentsStatsModifier = 1f;
	[Tooltip("Modify all the AI Driver stats by this value")]
	public float m_aiDriverStatsModifier = 1f;
	[Tooltip("Modify all the AI Component stats by this value")]
	public float m_aiComponentsStatsModifier = 1f;
	[Tooltip("Modify all the Rival Driver stats by this value")]
	public float m_rivalDriverStatsModifier = 1f;
	[Tooltip("Modify all the Rival Component stats by this value")]
	public float m_rivalComponentsStatsModifier = 1f;

	public F1GameRulesData CustomRules;

	public F1TrackData[] Tracks;

	public bool HasRival;

	public TeamLoadout[] m_loadouts;

	public F1TrackData GetRandomTrack() {
		// Integer Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
		// picked.
		return Tracks[Random.Range(0, Tracks.Length)];
	}

	public CarStats[] GetCarStats()
	{
		var stats = Game.CardManager.GetCarStats(Loadouts());
		for (var index = 0; index < stats.Length; index++)
		{
			// Entry 0 is treated as the player's car.
			if (index == 0) {
				stats[index].ApplyDriversModifier(this.m_playerDriverStatsModifier);
				stats[index].ApplyComponentsModifier(this.m_playerComponentsStatsModifier);				
			} else if (index == 1 && this.HasRival) {
				stats[index].ApplyDriversModifier(this.m_rivalDriverStatsModifier);
				stats[index].ApplyComponentsModifier(this.m_rivalComponentsStatsModifier);
			} else {
				stats[index].ApplyDriversModifier(this.m_aiDriverStatsModifier);
				stats[index].ApplyComponentsModifier(this.m_aiComponentsStatsModifier);
			}
		}
		return stats;
	}
	
	/// <summary>
	/// The order of m_loadouts decides which entries count as player and rival.
	/// </summary>
	public TeamLoadoutData[] Loadouts() => this.m_loadouts.Select(l => l.Data).ToArray();
}
