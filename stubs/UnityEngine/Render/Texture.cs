// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture, Sprite): sizes and pixels kept as data, no GPU side.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			base.width = width;
			base.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			// A wrong-sized array is partly copied here; Unity logs an error unless its length
			// equals width times height.
			System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));
		}

		// Uploading to the GPU: nothing to do, the pixels are already kept.
		public void Apply()
		{
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			base.width = width;
			base.height = height;
			this.depth = depth;
			this.format = format;
		}

		public RenderBuffer colorBuffer
		{
			get { return new RenderBuffer { texture = this }; }
		}

		public RenderBuffer depthBuffer
		{
			get { return new RenderBuffer { texture = this }; }
		}

		public bool Create()
		{
			// This stub always succeeds; Unity returns false when the texture cannot be created.
			return true;
		}

		public void Release()
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot is dropped in this stub; Unity keeps it on the sprite.
			return new Sprite { texture = texture, rect = rect };
		}
	}
}
