// Stand-in for GoKit (GoTweenConfig): which properties/fields of the target a tween
// moves (by reflection, from their value at start to the end value) and its update handler.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
	internal readonly List<Property> properties = new List<Property>();
	internal Action<AbstractGoTween> onUpdateHandler;

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		properties.Add(new Property(propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		properties.Add(new Property(propertyName, endValue, isRelative));
		return this;
	}

	public GoTweenConfig onUpdate(Action<AbstractGoTween> onUpdate)
	{
		onUpdateHandler = onUpdate;
		return this;
	}

	internal class Property
	{
		readonly string name;
		readonly object endValue;
		readonly bool isRelative;
		object start;
		object end;

		public Property(string name, object endValue, bool isRelative)
		{
			this.name = name;
			this.endValue = endValue;
			this.isRelative = isRelative;
		}

		public void prepare(object target)
		{
			start = getValue(target);
			end = endValue;
			if (isRelative) {
				end = endValue is Color ? (object)((Color)start + (Color)endValue) : (float)start + (float)endValue;
			}
		}

		public void apply(object target, float t)
		{
			object value = end is Color ? (object)Color.Lerp((Color)start, (Color)end, t) : Mathf.Lerp((float)start, (float)end, t);
			PropertyInfo property = target.GetType().GetProperty(name);
			if (property != null) {
				property.SetValue(target, value);
			} else {
				target.GetType().GetField(name).SetValue(target, value);
			}
		}

		object getValue(object target)
		{
			PropertyInfo property = target.GetType().GetProperty(name);
			return property != null ? property.GetValue(target) : target.GetType().GetField(name).GetValue(target);
		}
	}
}
