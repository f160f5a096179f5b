// Stand-in for the engine's UI graphics (UIBehaviour, Graphic, Image, RawImage, Text), Canvas and RectTransformUtility: state only, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public enum HorizontalWrapMode { Wrap, Overflow }

	public enum VerticalWrapMode { Truncate, Overflow }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
	}

	public static class RectTransformUtility
	{
		// With no camera (screen-space overlay) world and screen positions coincide.
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			Vector3 p = cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		/// <summary>
		/// This stays null until set, unlike Unity, whose getter falls back to the graphic's
		/// default material.
		/// </summary>
		public virtual Material material { get; set; }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// The nearest Canvas on this object or its parents.
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null) return c;
				}
				return null;
			}
		}

		/// <summary>
		/// This does nothing in this stub; Unity marks the material for rebuild on the next canvas
		/// update.
		/// </summary>
		public virtual void SetMaterialDirty() { }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
		public Font font { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public bool alignByGeometry { get; set; }
	}
}
