// Stand-in for the game engine's physics and data components (UnityEngine). Plain, not an
// engine: a flat ground at height 0, rigid bodies that integrate forces, velocity, spin and
// gravity each fixed step and rest on the ground, wheels that touch the ground while their body
// rests on it, and box triggers that tell the scripts of a body entering them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

	public class Rigidbody : Component
	{
		public float mass = 1;
		public Vector3 velocity = Vector3.zero;
		public Vector3 angularVelocity = Vector3.zero;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public Vector3 centerOfMass = Vector3.zero;
		public CollisionDetectionMode collisionDetectionMode;
		float maxAngularVelocity = 7;
		Vector3 force, torque;
		internal HashSet<Collider> inside = new HashSet<Collider>();

		public bool resting { get { return transform.position.y <= Physics.groundY + 0.01f; } }
		public void AddForce(Vector3 f) { force += f; }
		/// <summary>
		/// Torque here is later divided by mass, unlike Unity, which scales angular acceleration by
		/// the body's inertia tensor; centerOfMass is also ignored in this stub.
		/// </summary>
		public void AddRelativeTorque(Vector3 t) { torque += transform.TransformDirection(t); }
		public void SetMaxAngularVelocity(float max) { maxAngularVelocity = max; }
		public Vector3 GetPointVelocity(Vector3 point)
		{
			return velocity + Vector3.Cross(angularVelocity, point - transform.position);
		}

		internal void Step(float dt)
		{
			velocity += force / mass * dt;
			angularVelocity += torque / mass * dt;
			force = torque = Vector3.zero;
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			if (useGravity) velocity += Physics.gravity * dt;
			Transform t = transform;
			t.position += velocity * dt;
			float spin = angularVelocity.magnitude;
			if (spin > 1e-5f) t.rotation = Quaternion.AngleAxis(spin * dt * Mathf.Rad2Deg, angularVelocity) * t.rotation;
			if (t.position.y < Physics.groundY)
			{
				Vector3 p = t.position; p.y = Physics.groundY; t.position = p;
				if (velocity.y < 0) velocity.y = 0;
			}
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;
		public bool enabled = true;
		public Vector3 center = Vector3.zero;
		/// <summary>The box's full size along its own axes.</summary>
		public Vector3 size = Vector3.one;

		internal bool Contains(Vector3 point)
		{
			Vector3 l = transform.InverseTransformPoint(point) - center;
			return Mathf.Abs(l.x) <= size.x / 2 && Mathf.Abs(l.y) <= size.y / 2 && Mathf.Abs(l.z) <= size.z / 2;
		}
	}

	public struct JointSpring { public float spring, damper, targetPosition; }

	public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }

	public struct WheelHit { public Vector3 point, normal; public float force; }

	public class WheelCollider : Collider
	{
		public JointSpring suspensionSpring;
		public float mass = 1, radius = 0.5f, suspensionDistance = 0.3f;
		public WheelFrictionCurve sidewaysFriction, forwardFriction;

		Rigidbody body
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
					if (t.gameObject.rigidbody) return t.gameObject.rigidbody;
				return null;
			}
		}
		public bool isGrounded { get { Rigidbody b = body; return b && b.resting; } }
		public bool GetGroundHit(out WheelHit hit)
		{
			Vector3 p = transform.position;
			hit = new WheelHit { point = new Vector3(p.x, Physics.groundY, p.z), normal = Vector3.up };
			if (!isGrounded) return false;
			// The hit's force is a fixed quarter of the body's weight in this stub, unlike Unity,
			// which reports the suspension's actual force.
			hit.force = body.mass * -Physics.gravity.y / 4;
			return true;
		}
	}

	public struct RaycastHit { public Vector3 point, normal; public float distance; }

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public static float groundY = 0;

		/// <summary>
		/// Only the flat ground can be hit in this stub, unlike Unity, which tests the scene's
		/// colliders.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if (direction.y >= 0 || origin.y < groundY) return false;
			float d = (origin.y - groundY) / -direction.normalized.y;
			hit.point = origin + direction.normalized * d;
			hit.normal = Vector3.up;
			hit.distance = d;
			return true;
		}
		/// <summary>
		/// Empty in this stub; Unity stops the two colliders from colliding.
		/// </summary>
		public static void IgnoreCollision(Collider a, Collider b) { }

		internal static void Step()
		{
			List<Rigidbody> bodies = Engine.Live(typeof(Rigidbody)).Cast<Rigidbody>().ToList();
			List<Collider> triggers = Engine.Live(typeof(Collider)).Cast<Collider>().Where(c => c.isTrigger && c.enabled).ToList();
			foreach (Rigidbody b in bodies)
			{
				b.Step(Time.deltaTime);
				if (!b.detectCollisions) continue;
				foreach (Collider c in triggers)
				{
					if (c.destroyed || c.transform.IsChildOf(b.transform)) continue;
					// Only the body's position is tested and no exit message is sent, unlike
					// Unity, which uses collider overlap and sends OnTriggerExit.
					if (!c.Contains(b.transform.position)) b.inside.Remove(c);
					else if (b.inside.Add(c)) b.gameObject.SendMessage("OnTriggerEnter", c);
				}
			}
		}
	}

	public class Renderer : Component { public bool enabled = true; public Material material; }
	public class MeshRenderer : Renderer { }
	public class Material : Object { }
	public class Texture : Object { public int width = 16, height = 16; }
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class Light : Behaviour { }
	public class AudioClip : Object { }
	public class AudioSource : Behaviour
	{
		public AudioClip lastPlayed;
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
		public void PlayOneShot(AudioClip clip, float volume) { lastPlayed = clip; }
		public void Stop() { lastPlayed = null; }
	}
	public class ParticleEmitter : Component
	{
		public Vector3 localVelocity, worldVelocity;
		public float minSize = 0.1f, maxSize = 0.2f, minEnergy = 1, maxEnergy = 2, minEmission = 10, maxEmission = 20;
		public int emitted;
		public void Emit(Vector3 position, Vector3 velocity, float size, float energy, Color color) { emitted++; }
	}
	public class TextMesh : Component { public string text = ""; }
	public class GUIText : Behaviour { public string text = ""; }
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				GameObject o = GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault();
				return o ? o.GetComponent<Camera>() : null;
			}
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 d = new Vector3((p.x - Screen.width / 2f) / Screen.height, (p.y - Screen.height / 2f) / Screen.height, 1);
			return new Ray(transform.position, transform.TransformDirection(d));
		}
	}
}
