using QuaroLia;
using UnityEngine;

/// <summary>
/// A set of race rules kept as an asset, for races set up with their own rules (LocalRaceConfig).
/// </summary>
[CreateAssetMenu(menuName = "F1/Game Rules")]
public class F1GameRulesData : ScriptableObject
{
    public GameRules Data = new GameRules();
}
