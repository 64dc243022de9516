// Stand-in for the LeanTween asset: LeanTween.scale starts a tween that really runs over (scaled) time. A hidden
// runner object ("~LeanTween", kept across scenes, made again after a host reset) steps every tween in its Update;
// when the time is up the target value is set exactly and onComplete runs. A destroyed target drops its tween.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only three ease types here; LeanTween's enum has many more.
/// </summary>
public enum LeanTweenType { linear, easeOutBack, easeInBack }

public class LTDescr
{
    internal GameObject target;
    internal Vector3 from, to;
    internal float time, passed;
    internal bool started;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete;

    public LTDescr setEaseOutBack() { ease = LeanTweenType.easeOutBack; return this; }
    public LTDescr setEaseInBack() { ease = LeanTweenType.easeInBack; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    /// <summary>Advances the tween; true when it has finished.</summary>
    internal bool Step(float dt)
    {
        if (target == null) return true;
        if (!started) { from = target.transform.localScale; started = true; }
        passed += dt;
        float t = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        target.transform.localScale = t >= 1f ? to : from + (to - from) * Eased(t);
        if (t < 1f) return false;
        onComplete?.Invoke();
        return true;
    }

    float Eased(float t)
    {
        const float s = 1.70158f;
        switch (ease)
        {
            case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
            case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
            default: return t;
        }
    }
}

public static class LeanTween
{
    sealed class Runner : MonoBehaviour
    {
        internal readonly List<LTDescr> tweens = new List<LTDescr>();
        void Update()
        {
            foreach (LTDescr d in tweens.ToArray())
                if (d.Step(Time.deltaTime)) tweens.Remove(d);
        }
    }

    static Runner runner;

    static LTDescr Add(LTDescr d)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        runner.tweens.Add(d);
        return d;
    }

    /// <summary>Tweens the object's localScale to the given value over the given seconds.</summary>
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(new LTDescr { target = gameObject, to = to, time = time });
}
