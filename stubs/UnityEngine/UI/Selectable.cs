// Stand-in for the engine's UnityEngine.UI.Selectable, Button, Navigation and ColorBlock: selection state and navigation (explicit or by direction), no visual transitions.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode;
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;

		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white,
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
	{
		static readonly List<Selectable> enabledSelectables = new List<Selectable>();

		public Navigation navigation { get; set; } = Navigation.defaultNavigation;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public bool interactable { get; set; } = true;

		/// <summary>
		/// This stub checks only the interactable flag. Unity also returns false when an enclosing
		/// CanvasGroup disallows interaction.
		/// </summary>
		public virtual bool IsInteractable() { return interactable; }

		protected override void OnEnable() { base.OnEnable(); enabledSelectables.Add(this); }
		protected override void OnDisable() { enabledSelectables.Remove(this); base.OnDisable(); }

		public virtual void Select()
		{
			EventSystem system = EventSystem.current;
			if (system != null && !system.alreadySelecting) system.SetSelectedGameObject(gameObject);
		}

		// Of the enabled, interactable, navigable selectables lying ahead along dir (world space), the one
		// with the best closeness-to-the-line score (dot / squared distance), measured from this rect's edge.
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 from = transform.TransformPoint(EdgePoint(transform as RectTransform, Quaternion.Inverse(transform.rotation) * dir));
			float best = float.NegativeInfinity;
			Selectable found = null;
			foreach (Selectable s in enabledSelectables)
			{
				if (s == this || s == null || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
				RectTransform r = s.transform as RectTransform;
				Vector3 centre = r != null ? new Vector3(r.rect.center.x, r.rect.center.y, 0f) : Vector3.zero;
				Vector3 offset = s.transform.TransformPoint(centre) - from;
				float dot = Vector3.Dot(dir, offset);
				if (dot <= 0f) continue;
				float score = dot / offset.sqrMagnitude;
				if (score > best)
				{
					best = score;
					found = s;
				}
			}
			return found;
		}

		static Vector3 EdgePoint(RectTransform r, Vector2 dir)
		{
			if (r == null) return Vector3.zero;
			float m = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			if (m > 0f) dir /= m;
			Rect rect = r.rect;
			return new Vector3(rect.center.x + rect.width * dir.x * 0.5f, rect.center.y + rect.height * dir.y * 0.5f, 0f);
		}

		Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
		{
			Navigation nav = navigation;
			if (nav.mode == Navigation.Mode.Explicit) return explicitTarget;
			return (nav.mode & axis) != 0 ? FindSelectable(transform.rotation * dir) : null;
		}

		public virtual Selectable FindSelectableOnLeft() { return Find(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
		public virtual Selectable FindSelectableOnRight() { return Find(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
		public virtual Selectable FindSelectableOnUp() { return Find(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return Find(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable target = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left: target = FindSelectableOnLeft(); break;
				case MoveDirection.Right: target = FindSelectableOnRight(); break;
				case MoveDirection.Up: target = FindSelectableOnUp(); break;
				case MoveDirection.Down: target = FindSelectableOnDown(); break;
			}
			if (target != null && target.IsActive()) eventData.selectedObject = target.gameObject;
		}

		/// <summary>
		/// Both bodies are empty in this stub. In Unity, selecting and deselecting change the
		/// selectable's visual transition state.
		/// </summary>
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>
		/// Unity also plays the pressed colour transition before invoking onClick; here only the
		/// listeners run.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}
}
