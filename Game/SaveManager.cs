#define USEHUTCHANALYTICS

public class SaveManager : ZalnoviaSaveManager<Save> {
#if USEHUTCHANALYTICS
    /// <summary>
    /// Save from a snapshot of the current save (specified by save name) to local device.
    /// </summary>
    public static new void Save() {
        SaveLocal("save");
    }
#endif
}
