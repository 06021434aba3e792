/*
 * Deactivates its own game object as soon as it is enabled.
 */
using UnityEngine;

public class OnlyEnabledDuringDevelopment : MonoBehaviour {
    void OnEnable () {
        gameObject.SetActive(false);
    }
}
