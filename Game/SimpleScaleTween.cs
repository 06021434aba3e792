/*
 * Scales the object from startScale to endScale over duration seconds, after waiting delay
 * seconds. It restarts on every enable and stops on disable. It uses unscaled time, so it still
 * runs while the time scale is 0.
 */
using System.Collections;
using UnityEngine;

public class SimpleScaleTween : MonoBehaviour
{
    public Vector3 startScale = Vector3.one;
    public Vector3 endScale = Vector3.one;
    public float duration = 1.0f;
    public float delay;

    void OnEnable()
    {
        StartCoroutine(tweenScale());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator tweenScale()
    {
        var currentTime = 0.0f;
        transform.localScale = startScale;
        yield return new WaitForSecondsRealtime(delay);
        while (currentTime < duration)
        {
            currentTime += Time.unscaledDeltaTime;
            transform.localScale = Vector3.Lerp(startScale, endScale, currentTime/duration);
            yield return new WaitForEndOfFrame();
        }
        transform.localScale = endScale;
    }
}
