/*
 * Keeps this object on a car's camera-follow position in each LateUpdate, but only after Setup has
 * been called; the target car can be swapped at any time.
 */
using UnityEngine;

public class CameraSplineFollower : MonoBehaviour
{
    [SerializeField] ClientCar m_target;

    [SerializeField] Camera m_camera;

    public Camera Camera
    {
        get { return m_camera; }
    }

    bool m_isSetup = false;

    void LateUpdate() 
    {
        if (m_isSetup)
        {
            transform.position = m_target.GetCameraFollowPos();
        }
    }

    public void Setup()
    {
        m_isSetup = true;
    }    


    public void SetCameraTarget(ClientCar target)
    {
        m_target = target;
    }
}
