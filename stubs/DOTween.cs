// Stand-in for DOTween (DG.Tweening): the tweens the game calls, played on the engine stand-in's frames.
// A tween yielded in a coroutine, or its WaitForCompletion, waits for its end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

/// <summary>
/// Only two of DOTween's eases.
/// </summary>
public enum Ease { OutQuad, Linear }

/// <summary>
/// A Tween is itself a yield instruction here that waits for its end; in DOTween it is not, and
/// waiting for the end takes WaitForCompletion.
/// </summary>
public class Tween : CustomYieldInstruction
{
    private readonly float duration;
    private readonly Action<float> apply;
    private float elapsed;
    internal Ease ease = Ease.OutQuad;
    internal bool done;

    internal Tween(float duration, Action<float> apply)
    {
        this.duration = duration;
        this.apply = apply;
        DOTween.tweens.Add(this);
    }

    internal void Step()
    {
        elapsed = Math.Min(elapsed + Time.deltaTime, duration);
        var t = duration > 0f ? elapsed / duration : 1f;
        apply(ease == Ease.Linear ? t : t * (2f - t));
        done = elapsed >= duration;
    }

    public override bool keepWaiting => !done;
}

public static class DOTween
{
    internal static readonly List<Tween> tweens = new List<Tween>();

    internal static void Step()
    {
        foreach (var tween in tweens.ToArray()) tween.Step();
        tweens.RemoveAll(it => it.done);
    }
}

public static class ShortcutExtensions
{
    // The game moves with snapping off only.
    public static Tween DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
    {
        var from = target.position;
        return new Tween(duration, t => target.position = Vector3.Lerp(from, endValue, t));
    }

    public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration)
    {
        var from = target.localPosition;
        return new Tween(duration, t => target.localPosition = Vector3.Lerp(from, endValue, t));
    }

    public static Tween DOColor(this SpriteRenderer target, Color endValue, float duration)
    {
        var from = target.color;
        return new Tween(duration, t => target.color = Color.Lerp(from, endValue, t));
    }

    public static Tween DOColor(this Graphic target, Color endValue, float duration)
    {
        var from = target.color;
        return new Tween(duration, t => target.color = Color.Lerp(from, endValue, t));
    }

    public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) =>
        To(target.color.a, endValue, duration, it => target.color.a = it);

    public static Tween DOFade(this Graphic target, float endValue, float duration) =>
        To(target.color.a, endValue, duration, it => target.color.a = it);

    public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
        To(target.alpha, endValue, duration, it => target.alpha = it);

    public static Tween DOFade(this AudioSource target, float endValue, float duration) =>
        To(target.volume, endValue, duration, it => target.volume = it);

    private static Tween To(float from, float endValue, float duration, Action<float> set) =>
        new Tween(duration, t => set(from + (endValue - from) * t));

    public static Tween SetEase(this Tween tween, Ease ease)
    {
        tween.ease = ease;
        return tween;
    }

    public static Tween WaitForCompletion(this Tween tween) => tween;
}
