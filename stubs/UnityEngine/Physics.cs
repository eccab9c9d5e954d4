// Stand-in for the Unity engine (UnityEngine): 3D Rigidbody, Collider and Collision keep their values; no simulation.
namespace UnityEngine
{
	public class Rigidbody : Component { }

	public class Collider : Component
	{
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}
}
