// Stand-in for the Unity engine (UnityEngine): 2D bodies and colliders keep their values; queries test lines and circles against collider bounds. No simulation besides velocity moving a body.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force = 0, Impulse = 1 }
	public enum RigidbodyConstraints2D { FreezeRotation = 4 }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public bool isKinematic { get; set; }
		public float gravityScale { get; set; } = 1f;
		public RigidbodyConstraints2D constraints { get; set; }
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

		// A body of mass 1: a force changes the velocity over one fixed step, an impulse at once; no torque.
		public void AddForceAtPosition(Vector2 force, Vector2 position) { AddForceAtPosition(force, position, ForceMode2D.Force); }
		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode)
		{
			if (!isKinematic) velocity += force * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
		}

		internal void Step(float dt)
		{
			// A kinematic body stays in place here even with a velocity set, whereas in Unity a
			// kinematic Rigidbody2D still moves by its velocity.
			if (isKinematic) return;
			Vector2 v = velocity;
			if (v != Vector2.zero) transform.position += (Vector3)(v * dt);
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector2 size = LocalSize;
				// The size is scaled but not rotated, so a rotated box reports its unrotated
				// extent, whereas Unity's bounds enclose the rotated shape.
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
			}
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 LocalSize { get { return size; } }
	}

	public class Collision2D
	{
		public Collider2D collider { get; set; }
		public Rigidbody2D rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public float distance { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = Cast(origin, direction.normalized, distance, 0f, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}
		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return Fill(Cast(start, (end - start).normalized, (end - start).magnitude, 0f, layerMask), results);
		}
		public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
			return Fill(Cast(origin, dir, dir == Vector2.zero ? 0f : distance, radius, layerMask), results);
		}

		static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results)
		{
			int n = System.Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		// Sweeps a point or circle along a segment and reports the colliders whose bounds it touches, nearest first.
		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 dir, float distance, float radius, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Object o in EngineLoop.FindObjects(typeof(Collider2D), false))
			{
				Collider2D c = (Collider2D)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				Vector2 min = (Vector2)b.min - new Vector2(radius, radius), max = (Vector2)b.max + new Vector2(radius, radius);
				float tMin = 0f, tMax = float.IsInfinity(distance) ? float.MaxValue : distance;
				if (!Slab(origin.x, dir.x, min.x, max.x, ref tMin, ref tMax) || !Slab(origin.y, dir.y, min.y, max.y, ref tMin, ref tMax)) continue;
				// For a circle cast the reported point is the circle's centre where it first
				// touches, whereas Unity reports the contact point on the collider and gives the
				// centre separately.
				hits.Add(new RaycastHit2D { collider = c, point = origin + dir * tMin, distance = tMin });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
		{
			if (System.Math.Abs(d) < 1e-8f) return o >= min && o <= max;
			float t1 = (min - o) / d, t2 = (max - o) / d;
			if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
			tMin = System.Math.Max(tMin, t1);
			tMax = System.Math.Min(tMax, t2);
			return tMin <= tMax;
		}
	}
}
