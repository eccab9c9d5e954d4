// Stand-in for the Unity engine (UnityEngine): asset types (TextAsset, Texture, Texture2D, Sprite, AudioClip, Material, Shader); no pixels are drawn.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text { get { return WWW.DecodeText(m_Bytes); } }
		public override string ToString() { return text; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// Unity's constructor also allocates pixel data; this stub keeps only the size.
		/// </summary>
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Reads the size from a PNG header; null when the bytes are not a PNG image.
		internal static Texture2D FromPng(byte[] d)
		{
			if (d == null || d.Length < 24 || d[0] != 0x89 || d[1] != (byte)'P' || d[2] != (byte)'N' || d[3] != (byte)'G') return null;
			int w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
			int h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
			return new Texture2D(w, h);
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		Vector2 pivot;
		float pixelsPerUnit;
		public Bounds bounds
		{
			get { return new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = 100f, name = texture == null ? "" : texture.name };
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Unity returns null for a shader name it cannot find; this stub always returns a new
		/// Shader with that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader { get; set; }
	}
}
