using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A small tween that lives as a component on the object it animates. Add makes one; Move, FadeIn
/// or Tween gives it what to animate. It waits out its delay, reads the start value, then steps on
/// scaled time every frame it is active, raising OnUpdate each step and OnFinish at the end, after
/// which the component removes itself. Stop removes it without OnFinish.
/// </summary>
public class MyTween : MonoBehaviour
{
	public enum Loop
	{
		ONCE,
	}

	/// <summary>
	/// Value between from and to at progress t (0 to 1).
	/// </summary>
	public delegate float EaseFunction(float from, float to, float t);

	public class Easing
	{
		public static float EaseCircOut(float from, float to, float t)
		{
			return MyTween.EaseCircOut(from, to, t);
		}
	}

	public event Action OnUpdate;
	public event Action OnFinish;

	private float duration;
	private float delay;
	private Loop loop;
	private float elapsed;
	private bool begun;
	private bool finished;

	private Action begin;
	private Action<float> step;

	public static MyTween Add(GameObject target, float duration, float delay = 0f, Loop loop = Loop.ONCE)
	{
		MyTween tween = target.AddComponent<MyTween>();
		tween.duration = duration;
		tween.delay = delay;
		tween.loop = loop;
		return tween;
	}

	/// <summary>
	/// Moves the object from where it is when the delay ends to targetPosition, in local (Self) or
	/// world space.
	/// </summary>
	public MyTween Move(Vector3 targetPosition, EaseFunction ease, Space space)
	{
		Vector3 from = Vector3.zero;
		begin = () => { from = space == Space.Self ? transform.localPosition : transform.position; };
		step = (t) => {
			Vector3 v = new Vector3(ease(from.x, targetPosition.x, t), ease(from.y, targetPosition.y, t), ease(from.z, targetPosition.z, t));
			if (space == Space.Self) {
				transform.localPosition = v;
			} else {
				transform.position = v;
			}
		};
		return this;
	}

	/// <summary>
	/// Fades the object's widget in from clear to opaque; finishAction runs with OnFinish.
	/// </summary>
	public MyTween FadeIn(Action finishAction = null)
	{
		UIWidget widget = GetComponent<UIWidget>();
		step = (t) => {
			if (widget != null) {
				widget.alpha = EaseLiner(0f, 1f, t);
			}
		};
		if (finishAction != null) {
			OnFinish += finishAction;
		}
		return this;
	}

	/// <summary>
	/// Drives a float field or property of target, found by name, from its value when the delay
	/// ends to the given value.
	/// </summary>
	public MyTween Tween(object target, string memberName, float to, EaseFunction ease = null)
	{
		if (ease == null) {
			ease = EaseLiner;
		}
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		FieldInfo field = target.GetType().GetField(memberName, flags);
		PropertyInfo property = field == null ? target.GetType().GetProperty(memberName, flags) : null;
		if (field == null && property == null) {
			Debug.LogWarning("MyTween: " + target.GetType().Name + " has no member " + memberName);
			return this;
		}
		float from = 0f;
		begin = () => { from = (float)(field != null ? field.GetValue(target) : property.GetValue(target, null)); };
		step = (t) => {
			float v = ease(from, to, t);
			if (field != null) {
				field.SetValue(target, v);
			} else {
				property.SetValue(target, v, null);
			}
		};
		return this;
	}

	public void Stop()
	{
		finished = true;
		Destroy(this);
	}

	void Update()
	{
		if (finished) {
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay) {
			return;
		}
		if (!begun) {
			begun = true;
			if (begin != null) {
				begin();
			}
		}
		float t = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
		if (step != null) {
			step(t);
		}
		if (OnUpdate != null) {
			OnUpdate();
		}
		if (t < 1f) {
			return;
		}
		finished = true;
		Destroy(this);
		if (OnFinish != null) {
			OnFinish();
		}
	}

	public static float EaseLiner(float from, float to, float t)
	{
		return from + (to - from) * t;
	}

	public static float EaseQuadOut(float from, float to, float t)
	{
		return from - (to - from) * t * (t - 2f);
	}

	public static float EaseCubicOut(float from, float to, float t)
	{
		t -= 1f;
		return from + (to - from) * (t * t * t + 1f);
	}

	public static float EaseExpoIn(float from, float to, float t)
	{
		return t <= 0f ? from : from + (to - from) * Mathf.Pow(2f, 10f * (t - 1f));
	}

	public static float EaseExpoOut(float from, float to, float t)
	{
		return t >= 1f ? to : from + (to - from) * (1f - Mathf.Pow(2f, -10f * t));
	}

	public static float EaseCircOut(float from, float to, float t)
	{
		t -= 1f;
		return from + (to - from) * Mathf.Sqrt(1f - t * t);
	}
}
