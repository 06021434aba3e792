/*
 * Groups three colour settings into one combination. Create builds an unsaved in-memory instance,
 * and CarLivery.SetPresetColours applies a preset.
 */
using UnityEngine;

public class LiveryColourPreset : ScriptableObject
{
    public LiveryColourSettings Primary = default;
    public LiveryColourSettings Secondary = default;
    public LiveryColourSettings Tertiary = default;

    public static LiveryColourPreset Create(LiveryColourSettings primary, LiveryColourSettings secondary, LiveryColourSettings tertiary)
    {
        LiveryColourPreset preset = CreateInstance<LiveryColourPreset>();
        preset.Primary = primary;
        preset.Secondary = secondary;
        preset.Tertiary = tertiary;
        return preset;
    }
}
