// Stand-in for the engine's UnityEngine.Camera: view settings kept as data and real perspective projection maths from the camera's transform; nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		// The camera currently drawing; nothing draws here, so there is none.
		public static Camera current
		{
			get { return null; }
		}

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public float aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		// Copies the view settings and the transform's placement, as the engine does.
		public void CopyFrom(Camera other)
		{
			if (other == null)
				return;
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
		{
			targetTexture = colorBuffer.texture;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z;
			return new Vector3((l.x / (t * aspect) + 1f) * 0.5f * pixelWidth, (l.y / t + 1f) * 0.5f * pixelHeight, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
			Vector3 l = new Vector3((position.x / pixelWidth * 2f - 1f) * t * aspect, (position.y / pixelHeight * 2f - 1f) * t, position.z);
			return transform.position + transform.rotation * l;
		}

		// The ray starts on the near plane and runs away from the camera's position.
		public Ray ScreenPointToRay(Vector3 position)
		{
			position.z = nearClipPlane;
			Vector3 origin = ScreenToWorldPoint(position);
			return new Ray(origin, origin - transform.position);
		}
	}

	// A colour or depth surface of a render texture.
	public struct RenderBuffer
	{
		internal RenderTexture texture;
	}
}
