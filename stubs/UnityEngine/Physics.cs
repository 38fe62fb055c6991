// Stand-in for Unity 4's physics engine (PhysX): colliders as world-space axis-aligned boxes,
// ray/line/sphere casts, OverlapSphere, IgnoreCollision, CharacterController.Move, rigidbody
// integration, OnTriggerEnter/Exit and OnCollisionEnter messages. Written from the game's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		// Like Unity: the transform of the hit rigidbody if the collider has one, else the collider's.
		public Transform transform
		{
			get
			{
				Rigidbody r = rigidbody;
				return r != null ? r.transform : collider != null ? collider.transform : null;
			}
		}
	}

	public struct ContactPoint
	{
		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			this.point = point; this.normal = normal; this.thisCollider = thisCollider; this.otherCollider = otherCollider;
		}
		public Vector3 point { get; }
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
	}

	public class Collision
	{
		internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint contact)
		{
			// contacts always holds a single point, the centre of the overlap face found by the
			// sweep; Unity can report several contact points for one collision.
			collider = other; this.relativeVelocity = relativeVelocity; contacts = new[] { contact };
		}
		public Collider collider { get; }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
		public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : collider.transform; } }
		public GameObject gameObject { get { return transform.gameObject; } }
		public Vector3 relativeVelocity { get; }
		public ContactPoint[] contacts { get; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		// Worked out again only when the transform or the collider's shape changed since.
		[NonSerialized] internal long boundsAt = -1;
		[NonSerialized] Bounds worldBounds;
		public Bounds bounds
		{
			get
			{
				if (!transform.Unchanged(boundsAt)) { worldBounds = WorldBounds(); boundsAt = Transform.changes; }
				return worldBounds;
			}
		}
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}
		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

		public Vector3 ClosestPointOnBounds(Vector3 position) { return Physics.Clamp(position, bounds); }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			Vector3 n;
			if (!enabled || !Physics.Slab(bounds, ray.origin, ray.direction, out t, out n) || t > distance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set { field = value; boundsAt = -1; } }
		public Vector3 size { get; set { field = value; boundsAt = -1; } } = Vector3.one;
		internal override Bounds WorldBounds() { return Physics.Box(transform, center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set { field = value; boundsAt = -1; } }
		public float radius { get; set { field = value; boundsAt = -1; } } = 0.5f;
		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set { field = value; boundsAt = -1; } }
		public float radius { get; set { field = value; boundsAt = -1; } } = 0.5f;
		public float height { get; set { field = value; boundsAt = -1; } } = 2f;
		public int direction { get; set { field = value; boundsAt = -1; } } = 1;
		internal override Bounds WorldBounds()
		{
			float d = 2f * radius, h = Mathf.Max(height, d);
			Vector3 size = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
			return Physics.Box(transform, center, size);
		}
	}

	// Treated as its box: a settable size around the transform.
	public class MeshCollider : Collider
	{
		/// <summary>
		/// Unity's MeshCollider has no size property and takes its shape from its mesh; here the
		/// shape is only this box, scaled and rotated with the transform and then boxed again.
		/// </summary>
		public Vector3 size { get; set { field = value; boundsAt = -1; } } = Vector3.one;
		internal override Bounds WorldBounds() { return Physics.Box(transform, Vector3.zero, size); }
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set { field = value; boundsAt = -1; } }
		public float radius { get; set { field = value; boundsAt = -1; } } = 0.5f;
		public float height { get; set { field = value; boundsAt = -1; } } = 2f;
		/// <summary>
		/// Move never reads slopeLimit in this stub, while Unity's controller uses it to refuse
		/// slopes steeper than this angle.
		/// </summary>
		public float slopeLimit { get; set; } = 45f;
		public float stepOffset { get; set; } = 0.3f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		public CollisionFlags collisionFlags { get; private set; }
		float fallSpeed;

		// Upright capsule box; rotation moves only the centre.
		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)), h = height * Mathf.Abs(s.y);
			return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, Mathf.Max(h, 2f * r), 2f * r));
		}

		// Horizontal axes first (with step climbing), then vertical; each stops at collider surfaces.
		public CollisionFlags Move(Vector3 motion)
		{
			collisionFlags = CollisionFlags.None;
			if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
			List<Bounds> obs = Physics.Obstacles(this);
			Bounds b = bounds;
			Vector3 start = b.center;
			CollisionFlags f = CollisionFlags.None;
			for (int ax = 0; ax < 3; ax += 2)
			{
				float d = Physics.Get(motion, ax);
				if (d == 0f) continue;
				int hit;
				float got = Physics.Sweep(b, ax, d, obs, out hit);
				if (hit >= 0)
				{
					float rise = obs[hit].max.y - b.min.y;
					int up;
					if (rise > 0f && rise <= stepOffset && Physics.Sweep(b, 1, rise + 0.001f, obs, out up) > rise && up < 0)
					{
						Bounds raised = Physics.Shift(b, 1, rise + 0.001f);
						int hit2;
						float got2 = Physics.Sweep(raised, ax, d, obs, out hit2);
						if (Mathf.Abs(got2) > Mathf.Abs(got)) { b = raised; got = got2; hit = hit2; }
					}
					if (hit >= 0) f |= CollisionFlags.Sides;
				}
				b = Physics.Shift(b, ax, got);
			}
			if (motion.y != 0f)
			{
				int hy;
				float gy = Physics.Sweep(b, 1, motion.y, obs, out hy);
				if (hy >= 0) f |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
				b = Physics.Shift(b, 1, gy);
			}
			Vector3 delta = b.center - start;
			transform.position += delta;
			collisionFlags = f;
			// The Standing test also counts the controller as grounded when its bottom is within
			// 0.02 above a top face without any downward hit; Unity's isGrounded reports only
			// whether the last Move touched something below.
			isGrounded = (f & CollisionFlags.Below) != 0 || Physics.Standing(b, obs);
			velocity = Time.deltaTime > 0f ? delta / Time.deltaTime : Vector3.zero;
			return f;
		}

		public bool SimpleMove(Vector3 speed)
		{
			float dt = Time.deltaTime;
			fallSpeed = (isGrounded ? 0f : fallSpeed) + Physics.gravity.y * dt;
			Move(new Vector3(speed.x * dt, fallSpeed * dt, speed.z * dt));
			if (isGrounded) fallSpeed = 0f;
			return isGrounded;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool freezeRotation { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		internal Vector3 accel;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			float m = Mathf.Max(mass, 1e-6f);
			if (mode == ForceMode.Force) accel += force / m;
			else if (mode == ForceMode.Acceleration) accel += force;
			else if (mode == ForceMode.Impulse) velocity += force / m;
			else velocity += force;
		}

		// Linear fall-off to zero at the radius; the upwards modifier lowers the explosion centre.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
		{
			Vector3 c = worldCenterOfMass;
			float dist = Vector3.Distance(c, explosionPosition);
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float k = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			Vector3 dir = (c - (explosionPosition - new Vector3(0f, upwardsModifier, 0f))).normalized;
			AddForce(dir * (explosionForce * k), mode);
		}
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = -5, AllLayers = -1;
		const float Eps = 1e-4f;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		struct Pair : IEquatable<Pair>
		{
			public readonly Collider a, b;
			public Pair(Collider a, Collider b) { this.a = a; this.b = b; }
			public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a); }
			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
		}

		struct Contact { public Collider self, other; public Vector3 point, normal, rel; }

		static readonly HashSet<Pair> ignored = new HashSet<Pair>();
		static HashSet<Pair> triggers = new HashSet<Pair>(), touching = new HashSet<Pair>(), spareTriggers = new HashSet<Pair>();
		static int steps;

		// ---- queries (Unity 4: triggers are hit too; colliders the ray starts in are not) ----
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, 0f, out hitInfo, distance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return Cast(start, d, 0f, out hitInfo, d.magnitude, layerMask);
		}

		// A ray against boxes fattened by the radius; distance is how far the sphere travels.
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, Mathf.Max(radius, 0f), out hitInfo, distance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Engine.Live<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (Clamp(position, c.bounds) - position).sqrMagnitude <= radius * radius)
					list.Add(c);
			return list.ToArray();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null) return;
			if (ignore) ignored.Add(new Pair(collider1, collider2));
			else ignored.Remove(new Pair(collider1, collider2));
		}

		/// <summary>
		/// Each collider is tested as its world-space axis-aligned bounds box, so a ray that
		/// crosses a sphere's or a rotated box's bounds but misses the shape itself still hits;
		/// Unity tests the collider's real shape.
		/// </summary>
		static bool Cast(Vector3 o, Vector3 dir, float radius, out RaycastHit hit, float maxDistance, int mask)
		{
			hit = new RaycastHit();
			if (dir.sqrMagnitude < 1e-12f) return false;
			dir = dir.normalized;
			float best = maxDistance;
			bool found = false;
			foreach (Collider c in Engine.Live<Collider>())
			{
				if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds, fat = radius > 0f ? new Bounds(b.center, b.size + Vector3.one * (2f * radius)) : b;
				float t;
				Vector3 n;
				if (!Slab(fat, o, dir, out t, out n) || t > best || found && t == best) continue;
				best = t;
				found = true;
				Vector3 p = o + dir * t;
				hit = new RaycastHit { point = radius > 0f ? Clamp(p, b) : p, normal = n, distance = t, collider = c };
			}
			return found;
		}

		// Entry distance and face normal of a ray into a box; false if it misses or starts inside (a start on the
		// entry face within float error, as a character's feet on the ground, counts as on it).
		internal static bool Slab(Bounds b, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0f;
			int axis = -1;
			Vector3 mn = b.min, mx = b.max;
			for (int i = 0; i < 3; i++)
			{
				float oi = Get(o, i), di = Get(d, i), lo = Get(mn, i), hi = Get(mx, i);
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di, s = -1f;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < -Eps) return false;
			t = Math.Max(tmin, 0f);
			n = Axis(axis, sign);
			return true;
		}

		// ---- helpers ----
		internal static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		internal static Vector3 Axis(int i, float d) { return i == 0 ? new Vector3(d, 0f, 0f) : i == 1 ? new Vector3(0f, d, 0f) : new Vector3(0f, 0f, d); }
		internal static Bounds Shift(Bounds b, int i, float d) { return new Bounds(b.center + Axis(i, d), b.size); }
		internal static Vector3 Clamp(Vector3 p, Bounds b) { return Vector3.Min(Vector3.Max(p, b.min), b.max); }

		// World box of a local box under a transform (scaled, rotated, then boxed again).
		internal static Bounds Box(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 e = Vector3.Scale(size * 0.5f, t.lossyScale);
			Quaternion r = t.rotation;
			Vector3 x = r * new Vector3(e.x, 0f, 0f), y = r * new Vector3(0f, e.y, 0f), z = r * new Vector3(0f, 0f, e.z);
			Vector3 ext = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
			return new Bounds(t.TransformPoint(center), ext * 2f);
		}

		static bool IsUnder(Transform t, Transform root)
		{
			for (; (object)t != null; t = t.parent)
				if (ReferenceEquals(t, root)) return true;
			return false;
		}

		static bool IsIgnored(Collider a, Collider b) { return ignored.Count > 0 && ignored.Contains(new Pair(a, b)); }

		static bool Overlap2(Vector3 mn, Vector3 mx, Bounds o, int ax)
		{
			Vector3 omn = o.min, omx = o.max;
			for (int k = 0; k < 3; k++)
				if (k != ax && (Get(mn, k) >= Get(omx, k) - Eps || Get(mx, k) <= Get(omn, k) + Eps)) return false;
			return true;
		}

		// How far box b can move by d along axis ax before touching an obstacle (hit: its index, or -1).
		internal static float Sweep(Bounds b, int ax, float d, List<Bounds> obs, out int hit)
		{
			hit = -1;
			if (d == 0f) return 0f;
			Vector3 mn = b.min, mx = b.max;
			for (int i = 0; i < obs.Count; i++)
			{
				if (!Overlap2(mn, mx, obs[i], ax)) continue;
				if (d > 0f)
				{
					float gap = Get(obs[i].min, ax) - Get(mx, ax);
					if (gap >= -Eps && gap < d) { d = Mathf.Max(gap, 0f); hit = i; }
				}
				else
				{
					float gap = Get(obs[i].max, ax) - Get(mn, ax);
					if (gap <= Eps && gap > d) { d = Mathf.Min(gap, 0f); hit = i; }
				}
			}
			return d;
		}

		internal static bool Standing(Bounds b, List<Bounds> obs)
		{
			foreach (Bounds o in obs)
			{
				float gap = b.min.y - o.max.y;
				if (gap >= -Eps && gap <= 0.02f && Overlap2(b.min, b.max, o, 1)) return true;
			}
			return false;
		}

		// Solid colliders a character controller stops at: not itself, its children or ignored ones.
		internal static List<Bounds> Obstacles(CharacterController cc)
		{
			List<Bounds> list = new List<Bounds>();
			Transform me = cc.transform;
			foreach (Collider c in Engine.Live<Collider>())
				if (!ReferenceEquals(c, cc) && c.enabled && !c.isTrigger && !IsUnder(c.transform, me) && !IsIgnored(cc, c))
					list.Add(c.bounds);
			return list;
		}

		static bool Alive(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

		// To the collider's object, and to its rigidbody's object when that is another one.
		static void Send(Collider c, string message, object arg)
		{
			if (!Alive(c)) return;
			GameObject g = c.gameObject;
			g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = c.attachedRigidbody;
			if (r != null && r.gameObject != g && r.gameObject.activeInHierarchy) r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Vector3 VelocityOf(Collider c, Rigidbody r)
		{
			if (r != null) return r.velocity;
			CharacterController cc = c as CharacterController;
			return cc != null ? cc.velocity : Vector3.zero;
		}

		// ---- one physics step: bodies, then contacts, then triggers ----
		internal static void Simulate(float dt)
		{
			if (ignored.Count > 0 && ++steps % 50 == 0) ignored.RemoveWhere(p => p.a == null || p.b == null);
			List<Collider> cols = new List<Collider>();
			foreach (Collider c in Engine.Live<Collider>()) if (c.enabled) cols.Add(c);
			int n = cols.Count;
			Bounds[] bb = new Bounds[n];
			Rigidbody[] att = new Rigidbody[n];
			for (int i = 0; i < n; i++) { bb[i] = cols[i].bounds; att[i] = cols[i].attachedRigidbody; }

			List<Contact> contacts = new List<Contact>();
			HashSet<Pair> nowTouching = new HashSet<Pair>();
			List<Bounds> obs = new List<Bounds>();
			List<int> obsIdx = new List<int>();
			foreach (Rigidbody rb in Engine.Live<Rigidbody>())
			{
				if (rb.isKinematic) continue;
				Vector3 v = rb.velocity + rb.accel * dt;
				rb.accel = Vector3.zero;
				if (rb.useGravity) v += gravity * dt;
				v *= Mathf.Max(0f, 1f - rb.drag * dt);
				Vector3 w = rb.angularVelocity;
				if (!rb.freezeRotation && w.sqrMagnitude > 1e-12f)
				{
					rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
					rb.angularVelocity = w * Mathf.Max(0f, 1f - rb.angularDrag * dt);
				}
				Bounds body = new Bounds();
				Collider self = null;
				List<int> own = new List<int>();
				for (int i = 0; i < n; i++)
					if (ReferenceEquals(att[i], rb))
					{
						own.Add(i);
						if (cols[i].isTrigger) continue;
						if (self == null) body = bb[i]; else body.Encapsulate(bb[i]);
						if (self == null) self = cols[i];
					}
				Vector3 move = v * dt, start = body.center;
				if ((object)self != null)
				{
					obs.Clear();
					obsIdx.Clear();
					for (int i = 0; i < n; i++)
					{
						if (ReferenceEquals(att[i], rb) || cols[i].isTrigger) continue;
						bool skip = false;
						foreach (int j in own)
							if (IsIgnored(cols[j], cols[i])) skip = true;
						if (skip) continue;
						obs.Add(bb[i]);
						obsIdx.Add(i);
					}
					for (int ax = 0; ax < 3; ax++)
					{
						float d = Get(move, ax);
						int hit;
						float got = Sweep(body, ax, d, obs, out hit);
						body = Shift(body, ax, got);
						if (hit < 0) continue;
						int oi = obsIdx[hit];
						Collider other = cols[oi];
						Bounds o = bb[oi];
						Vector3 lo = Vector3.Max(body.min, o.min), hi = Vector3.Min(body.max, o.max), p = (lo + hi) * 0.5f;
						p = p - Axis(ax, Get(p, ax)) + Axis(ax, d > 0f ? Get(o.min, ax) : Get(o.max, ax));
						Pair key = new Pair(self, other);
						if (nowTouching.Add(key) && !touching.Contains(key))
							contacts.Add(new Contact { self = self, other = other, point = p, normal = Axis(ax, d > 0f ? -1f : 1f), rel = v - VelocityOf(other, att[oi]) });
						// The velocity component along the blocked axis is simply zeroed and the
						// struck body is not pushed; Unity's solver applies bounciness, friction
						// and momentum exchange between the bodies.
						v -= Axis(ax, Get(v, ax));
					}
					move = body.center - start;
				}
				rb.transform.position += move;
				rb.velocity = v;
				for (int i = 0; i < n; i++) if (ReferenceEquals(att[i], rb)) bb[i] = cols[i].bounds;
			}
			touching = nowTouching;
			// Only OnCollisionEnter is sent, once per newly touching pair; Unity also sends
			// OnCollisionStay while contact lasts and OnCollisionExit when it ends, and neither is
			// ever sent here.
			foreach (Contact c in contacts)
			{
				Send(c.self, "OnCollisionEnter", new Collision(c.other, c.rel, new ContactPoint(c.point, c.normal, c.self, c.other)));
				Send(c.other, "OnCollisionEnter", new Collision(c.self, -c.rel, new ContactPoint(c.point, -c.normal, c.other, c.self)));
			}

			// Trigger pairs: one side a trigger, one side with a rigidbody or a character controller (per-collider facts
			// read once: a scene holds hundreds of colliders, pooled ones parked on top of each other).
			// (the last step's set is emptied and filled again: a new one, with thousands of pairs, would be a large object each step)
			HashSet<Pair> now = spareTriggers;
			now.Clear();
			bool[] trig = new bool[n], moves = new bool[n];
			Vector3[] low = new Vector3[n], high = new Vector3[n];
			for (int i = 0; i < n; i++)
			{
				trig[i] = cols[i].isTrigger;
				moves[i] = (object)att[i] != null || cols[i] is CharacterController;
				low[i] = bb[i].min;
				high[i] = bb[i].max;
			}
			for (int i = 0; i < n; i++)
			{
				Collider a = cols[i];
				for (int j = i + 1; j < n; j++)
				{
					if (!trig[i] && !trig[j] || !moves[i] && !moves[j]) continue;
					if (low[i].x > high[j].x || high[i].x < low[j].x || low[i].y > high[j].y || high[i].y < low[j].y || low[i].z > high[j].z || high[i].z < low[j].z) continue;
					if ((object)att[i] != null && ReferenceEquals(att[i], att[j])) continue;
					Collider b = cols[j];
					if (IsUnder(a.transform, b.transform) || IsUnder(b.transform, a.transform) || IsIgnored(a, b)) continue;
					now.Add(new Pair(a, b));
				}
			}
			HashSet<Pair> before = triggers;
			triggers = now;
			// OnTriggerStay is never sent; Unity sends it each step to both sides of a trigger
			// pair that still overlaps.
			foreach (Pair p in now)
				if (!before.Contains(p))
				{
					Send(p.a, "OnTriggerEnter", p.b);
					Send(p.b, "OnTriggerEnter", p.a);
				}
			// Pairs whose collider went away (destroyed, disabled, inactive) are dropped without Exit, as in Unity 4.
			foreach (Pair p in before)
				if (!now.Contains(p) && Alive(p.a) && Alive(p.b))
				{
					Send(p.a, "OnTriggerExit", p.b);
					Send(p.b, "OnTriggerExit", p.a);
				}
			spareTriggers = before;
		}
	}
}
