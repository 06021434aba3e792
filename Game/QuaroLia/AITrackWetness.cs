namespace QuaroLia
{
    /// <summary>
    /// How wet the track surface is, from dry to wet (Weather.WetnessToEnum).
    /// </summary>
    public enum AITrackWetness
    {
        Dry,
        DampPatches,
        Damp,
        Wet,
    }
}
