// Stand-in for Unity's physics: not the engine, only the members the game calls. Kept plain: bodies move by
// their forces and drag on the level plane, overlaps of axis-aligned boxes give trigger and collision
// messages (relative velocity, one contact), and rays hit box colliders on the masked layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public float drag;
        public RigidbodyConstraints constraints;
        Vector3 force;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 addedForce) { force += addedForce; }

        internal void Step(float dt)
        {
            velocity = (velocity + force / mass * dt) * Mathf.Max(0, 1 - drag * dt);
            // The stub has no gravity: vertical speed is zeroed every step, so bodies stay on
            // their plane. Unity's rotation freezes have no effect here because nothing turns a
            // body.
            velocity.y = 0;
            force = Vector3.zero;
            for (int axis = 0; axis < 3; ++axis)
            {
                if (((int)constraints & (2 << axis)) != 0) { velocity[axis] = 0; }
            }
            position += velocity * dt;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal Vector3 min => transform.position + center - size / 2;
        internal Vector3 max => transform.position + center + size / 2;
    }

    /// <summary>
    /// A sphere has no shape in this stub: raycasts and contacts only ever see BoxColliders, unlike
    /// Unity.
    /// </summary>
    public class SphereCollider : Collider { }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
        public Collider collider;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { ["Default"] = 0 };

        // A new name gets the next user layer, from 8 on.
        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out int layer) ? layer : layers[layerName] = layers.Count + 7;
    }

    public static class Physics
    {
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            direction.Normalize();
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
            {
                // Slabs: the ray enters the box at the latest of its entries into the three slabs.
                float near = 0, far = maxDistance;
                int face = -1;
                Vector3 min = box.min, max = box.max;
                for (int axis = 0; axis < 3; ++axis)
                {
                    if (Mathf.Abs(direction[axis]) < 1e-6f)
                    {
                        if (origin[axis] < min[axis] || origin[axis] > max[axis]) { far = -1; }
                        continue;
                    }
                    float t1 = (min[axis] - origin[axis]) / direction[axis], t2 = (max[axis] - origin[axis]) / direction[axis];
                    if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); face = axis; }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                // A ray that starts inside a box does not hit it.
                if (face < 0 || near > far || near >= hitInfo.distance) { continue; }
                Vector3 normal = Vector3.zero;
                normal[face] = direction[face] > 0 ? -1 : 1;
                hitInfo = new RaycastHit { point = origin + direction * near, normal = normal, distance = near };
            }
            return hitInfo.distance < float.MaxValue;
        }

        internal static void Step()
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) { body.Step(Time.fixedDeltaTime); }

            BoxCollider[] boxes = Object.FindObjectsOfType<BoxCollider>();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Length; ++i)
            {
                for (int j = i + 1; j < boxes.Length; ++j)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    Rigidbody bodyA = a.GetComponent<Rigidbody>(), bodyB = b.GetComponent<Rigidbody>();
                    if (bodyA == null && bodyB == null) { continue; }

                    // The overlap box; the normal is along its thinnest side, from b towards a.
                    Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
                    Vector3 point = Vector3.zero, normal = Vector3.zero;
                    float thinnest = float.MaxValue;
                    for (int axis = 0; axis < 3; ++axis)
                    {
                        float low = Math.Max(aMin[axis], bMin[axis]), high = Math.Min(aMax[axis], bMax[axis]);
                        point[axis] = (low + high) / 2;
                        if (high - low < thinnest) { thinnest = high - low; normal = Vector3.zero; normal[axis] = aMin[axis] + aMax[axis] > bMin[axis] + bMax[axis] ? 1 : -1; }
                    }
                    if (thinnest <= 0) { continue; }

                    bool entered = now.Add((a, b)) && !touching.Contains((a, b));
                    // Unlike Unity, the stub sends no OnTriggerStay, OnTriggerExit or
                    // OnCollisionExit. A pair that stops overlapping simply drops out of the
                    // touching set.
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (!entered) { continue; }
                        Engine.Send(a.gameObject, "OnTriggerEnter", b);
                        Engine.Send(b.gameObject, "OnTriggerEnter", a);
                        continue;
                    }
                    Vector3 relative = (bodyA == null ? Vector3.zero : bodyA.velocity) - (bodyB == null ? Vector3.zero : bodyB.velocity);
                    string message = entered ? "OnCollisionEnter" : "OnCollisionStay";
                    // Contacts only send messages here: bodies are not pushed apart and their
                    // velocities are left as they were, unlike Unity's solver.
                    Engine.Send(a.gameObject, message, Contact(a, b, relative, point, normal));
                    Engine.Send(b.gameObject, message, Contact(b, a, -relative, point, -normal));
                }
            }
            touching = now;
        }

        static Collision Contact(BoxCollider self, BoxCollider other, Vector3 relativeVelocity, Vector3 point, Vector3 normal) =>
            new Collision { relativeVelocity = relativeVelocity, collider = other, contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self } } };
    }
}
