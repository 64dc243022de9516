/*
 * Moves the object to a random offset within magnitude of its rest position every frame for
 * duration seconds of unscaled time, then puts it back; only one shake runs at a time.
 */
using System.Collections;
using UnityEngine;

//Schudt de camera kort en zet hem daarna terug
public class CameraShaker : MonoBehaviour
{
    public float duration = 0.4f;
    public float magnitude = 0.3f;

    private Coroutine shakeRoutine;
    private Vector3 restPosition;

    public void TriggerShake()
    {
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            // Restore first: the new Shake reads restPosition from the current position and would
            // otherwise keep the jittered offset as its rest.
            transform.localPosition = restPosition;
        }
        shakeRoutine = StartCoroutine(Shake());
    }

    IEnumerator Shake()
    {
        restPosition = transform.localPosition;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            transform.localPosition = restPosition + Random.insideUnitSphere * magnitude;
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        transform.localPosition = restPosition;
        shakeRoutine = null;
    }
}
