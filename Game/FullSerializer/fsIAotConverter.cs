/*
 * Exposes a read-only model Type and an fsAotVersionInfo for each implementer.
 */
namespace FullSerializer
{
    public interface fsIAotConverter
    {
        System.Type ModelType { get; }
        fsAotVersionInfo VersionInfo { get; }
    }
}
