// Stand-in for GoKit (AbstractGoTween, GoTween): a tween of a target over a duration,
// linear, with update and complete handlers.
using System;

public abstract class AbstractGoTween
{
	internal object target;
	protected float duration;
	float elapsed;
	protected Action<AbstractGoTween> onUpdateHandler;
	Action<AbstractGoTween> onCompleteHandler;

	public AbstractGoTween setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}

	// advances the tween; true once it has reached its end
	internal bool update(float deltaTime)
	{
		elapsed = Math.Min(elapsed + deltaTime, duration);
		apply(duration > 0f ? elapsed / duration : 1f);
		if (onUpdateHandler != null) {
			onUpdateHandler(this);
		}
		return elapsed >= duration;
	}

	internal void complete()
	{
		if (onCompleteHandler != null) {
			onCompleteHandler(this);
		}
	}

	protected abstract void apply(float t);
}

public class GoTween : AbstractGoTween
{
	readonly GoTweenConfig config;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		onUpdateHandler = config.onUpdateHandler;
		foreach (GoTweenConfig.Property property in config.properties) {
			property.prepare(target);
		}
	}

	protected override void apply(float t)
	{
		foreach (GoTweenConfig.Property property in config.properties) {
			property.apply(target, t);
		}
	}
}
