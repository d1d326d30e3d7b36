/*
 * Grows a patch object from nothing to full size as soon as it wakes, and shrinks it back to zero
 * when Despawn is called. Both animations cancel the running tween first and then drive the
 * uniform scale from a lerp on the tween's progress. The completion callback clears the tween
 * reference.
 */
using DigitalRuby.Tween;
using System;
using UnityEngine;

public class PatchAnimations : MonoBehaviour
{
    [SerializeField]
    private float m_timeToSpawnPatch = .25f;
    [SerializeField]
    private float m_timeToDispawnPatch = .25f;

    private FloatTween patchAnimation;

    void Awake()
    {
        Spawn();
    }

    void CancelChangeState()
    {
        if (patchAnimation != null)
        {
            patchAnimation.Stop(TweenStopBehavior.DoNotModify);
        }
    }

    public void Spawn()
    {
        // Stops a running despawn so the two tweens do not fight over the scale.
        CancelChangeState();

        float startingSize = 0f;

        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = Mathf.Lerp(startingSize, 1, t.CurrentProgress);
            gameObject.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);
        };

        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            patchAnimation = null;
        };

        // Runs for m_timeToSpawnPatch seconds, 0.25 by default, with the tween's value ignored in
        // favour of its progress.
        patchAnimation = TweenFactory.Tween("PatchSpawn" + gameObject.GetInstanceID(), 0.0f, 1.0f, m_timeToSpawnPatch, TweenScaleFunctions.CubicEaseInOut, updateScale, completeScale);

    }

    public void Despawn()
    {
        CancelChangeState();
        // Starts from the current size, so interrupting a half-finished spawn at 0.5 shrinks from
        // 0.5 rather than from 1.
        float startingSize = transform.localScale.x;

        Action<ITween<float>> updateScale = delegate (ITween<float> t)
        {
            float newScaleSize = Mathf.Lerp(startingSize, 0, t.CurrentProgress);
            gameObject.transform.localScale = new Vector3(newScaleSize, newScaleSize, newScaleSize);
        };

        Action<ITween<float>> completeScale = delegate (ITween<float> t)
        {
            patchAnimation = null;
        };

        patchAnimation = TweenFactory.Tween("PatchDespawn" + gameObject.GetInstanceID(), 0f, 1.0f, m_timeToDispawnPatch, TweenScaleFunctions.CubicEaseInOut, updateScale, completeScale);
    }
}
