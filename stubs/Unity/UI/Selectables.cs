// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Toggle, ToggleGroup and Slider with Unity's events.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;

		public bool IsInteractable() { return interactable; }

		protected bool IsActive() { return gameObject.activeInHierarchy && enabled; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>
		/// The pointer button in eventData is ignored here, while Unity's Button reacts to the left
		/// button only.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		ToggleGroup m_Group;
		bool m_IsOn;

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.RegisterToggle(this);
					if (m_IsOn)
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		// A toggle copied with Instantiate joins its group when it comes alive.
		void OnEnable()
		{
			if (m_Group != null)
				m_Group.RegisterToggle(this);
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				// In a group that may not be empty, the last toggle on stays on.
				if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherToggleOn(this))
					return;
				m_IsOn = value;
				if (m_IsOn && m_Group != null)
					m_Group.NotifyToggleOn(this);
				onValueChanged.Invoke(m_IsOn);
			}
		}

		/// <summary>
		/// Here too eventData is ignored, unlike Unity's left-button check.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}

	public class ToggleGroup : MonoBehaviour
	{
		public bool allowSwitchOff;
		readonly List<Toggle> m_Toggles = new List<Toggle>();

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		internal bool AnyOtherToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles)
				if (t != toggle && t.isOn)
					return true;
			return false;
		}

		/// <summary>
		/// Any toggle is accepted here, while Unity throws an ArgumentException for a toggle that
		/// is not in the group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle t in m_Toggles.ToArray())
				if (t != toggle)
					t.isOn = false;
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue = 0f;
		public float maxValue = 1f;
		public bool wholeNumbers;
		float m_Value;

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = value < minValue ? minValue : (value > maxValue ? maxValue : value);
				if (wholeNumbers)
					v = (float)System.Math.Round(v);
				if (v == m_Value)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
