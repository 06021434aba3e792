/*
 * At start, sets the sibling text to the localised string for a serialized key, leaving it
 * unchanged for the null key.
 */
using UnityEngine;

[RequireComponent(typeof(ZalnoviaTextPro))]
public class LocaliseZalnoviaTextPro : MonoBehaviour
{
    [SerializeField] private LocalisationKeysClass LocalisationKey;

    private void Start()
    {
        if (LocalisationKey.Value != LocalisationKeys.NULL_KEY)
        {
           ZalnoviaTextPro zalnoviaTextPro = GetComponent<ZalnoviaTextPro>();
           zalnoviaTextPro.text = Game.Localise(LocalisationKey.Value);
        }
    }
}
