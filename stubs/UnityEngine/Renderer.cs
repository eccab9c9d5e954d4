// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer and ParticleSystem keep what code sets; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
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
		bool m_Playing;
		public bool enableEmission { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public bool isPlaying { get { return m_Playing; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			m_Playing = true;
			if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) p.m_Playing = true;
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			m_Playing = false;
			if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_Playing = false;
		}
	}
}
