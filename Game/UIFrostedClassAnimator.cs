/*
 * Drives a frosted-glass effect from Value, which ranges from 0 to 1. Without a UIScreenShotBlur,
 * Value is written to the image material's _Value. With one, the image is hidden, and the blur
 * captures once each time Value rises above 0 and stays enabled while it is above 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFrostedClassAnimator : MonoBehaviour
{
    [Range(0.0f, 1.0f)]
    public float Value;

    private ZalnoviaImage image;
    private float previousValue;
    private UIScreenShotBlur screenshotBlur;
    private bool didTakeScreenshotBlur = false;

    // ReSharper disable once InconsistentNaming
    public bool DoesUseScreenshotBlur { get; protected set;} 

    void Awake()
    {
        screenshotBlur = GetComponent<UIScreenShotBlur>();
        image = GetComponent<ZalnoviaImage>();
        // The material is copied so that changing _Value affects only this image, not others
        // sharing the material.
        image.material = new Material(image.material);
        previousValue = Value;
        image.material.SetFloat("_Value", Value);
        if (screenshotBlur != null)
        {
            screenshotBlur.enabled = false;
            DoesUseScreenshotBlur = true;
            image.enabled = false;
        }
    }

    void Update()
    {
        if (DoesUseScreenshotBlur)
        {
            if (!didTakeScreenshotBlur && Value > 0)
            {
                didTakeScreenshotBlur = true;
                screenshotBlur.CaptureBlur();
            }
            else if (didTakeScreenshotBlur && Mathf.Approximately(Value, 0))
            {
                didTakeScreenshotBlur = false;
            }
            screenshotBlur.enabled = Value > 0;
        }
        else if(!Mathf.Approximately(Value, previousValue))
        {
            previousValue = Value;
            image.material.SetFloat("_Value", Value);
        }
    }
}
