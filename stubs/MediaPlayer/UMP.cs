// Stand-in for UMP, the Universal Media Player (namespace UMP): UIConfirmPopup.Generic.cs imports
// it but uses nothing from it, and ZalnoviaMediaPlayer talks only to the game's own IMediaPlayer,
// so the namespace is only declared; no video plays.
namespace UMP
{
}
