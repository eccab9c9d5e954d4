// Stand-in for the Unity engine (UnityEngine): 3D Rigidbody, Collider and Collision keep their values; no simulation.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Vector3 relativeVelocity { get; set; }
	}
}
