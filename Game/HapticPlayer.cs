/*
 * Exposes three parameterless methods that route a haptic feedback event with light, medium or
 * heavy impact strength.
 */
using UnityEngine;

public class HapticPlayer : MonoBehaviour {
    public void VibrateLight() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, HapticFeedbackType.ImpactLight);
    }

    public void VibrateMedium() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, HapticFeedbackType.ImpactMedium);
    }

    public void VibrateHeavy() {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.HapticFeedback, HapticFeedbackType.ImpactHeavy); 
    }
}
