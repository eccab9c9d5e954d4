// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer and ParticleSystem keep what code sets; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				Bounds b = sprite.bounds;
				Vector3 s = transform.lossyScale;
				Vector3 size = Vector3.Scale(b.size, s);
				return new Bounds(transform.TransformPoint(b.center), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
			}
		}
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		/// <summary>
		/// Play and Stop do nothing here, whereas Unity starts and stops the emission.
		/// </summary>
		public void Play() { }
		public void Stop() { }
	}
}
