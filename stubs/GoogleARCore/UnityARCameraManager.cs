// Stand-in for the Unity ARKit plugin's camera component (UnityARCameraManager): the AR device is
// not here, so the component does nothing.
using UnityEngine;

public class UnityARCameraManager : MonoBehaviour
{
}
