// Stand-in for the engine's immediate-mode GUI (UnityEngine.GUI, GUIStyle, GUIContent, GUISkin, GUIUtility) and text enums and Font: draws nothing, keeps state.
namespace UnityEngine
{
	/// <summary>
	/// This stub draws nothing in Box, DrawTexture or Label, unlike Unity, which draws during
	/// OnGUI.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum TextClipping { Overflow, Clip }

	public class Font : Object
	{
	}

	public class GUIContent
	{
		public string text;

		public GUIContent() : this("") { }
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public TextClipping clipping;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			clipping = other.clipping;
		}

		// No font metrics here: an estimate of 0.55 em per character and 1.2 em per line (size 0 means the default 13).
		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13;
			string[] lines = (content.text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				if (line.Length > longest) longest = line.Length;
			}
			return new Vector2(longest * size * 0.55f, lines.Length * size * 1.2f);
		}
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle { normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
		public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter, normal = new GUIStyleState { textColor = new Color(0.8f, 0.8f, 0.8f, 1f) } };
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin = new GUISkin();

		public static void Box(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		/// <summary>
		/// These return the text unchanged. Unity's TextArea and TextField return the text as
		/// edited by keyboard input.
		/// </summary>
		public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
