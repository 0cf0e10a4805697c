// Stand-in for the Unity engine, not Unity itself: a plain 2D physics of boxes for the game's scripts.
// Bodies fall and move by their velocity; overlapping boxes are pushed apart on the axis of least overlap,
// and contacts that begin or end send OnCollisionEnter2D and OnCollisionExit2D to both sides.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;

        public void AddForce(Vector2 force, ForceMode2D mode) =>
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.deltaTime);
    }

    public abstract class Collider2D : Component
    {
        internal Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();

        internal abstract void GetBounds(out Vector2 center, out Vector2 half);
    }

    // Size and offset are scaled by the transform; its rotation is ignored.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;

        internal override void GetBounds(out Vector2 center, out Vector2 half)
        {
            Vector3 scale = transform.lossyScale;
            center = transform.TransformPoint(offset);
            half = new Vector2(MathF.Abs(size.x * scale.x) / 2f, MathF.Abs(size.y * scale.y) / 2f);
        }
    }

    public class Collision2D
    {
        /// <summary>
        /// Only the other collider is carried; Unity's Collision2D also gives contact points and
        /// relative velocity.
        /// </summary>
        public Collider2D collider;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public struct LayerMask
    {
        // The project's layer names, by layer number.
        public static readonly string[] layers = new string[32];

        public int value;

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics2D
    {
        private const float ContactGap = 1e-3f;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        internal static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        // The nearest collider on the mask's layers that the segment crosses.
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            RaycastHit2D hit = default;
            float nearest = float.MaxValue;
            foreach (Collider2D collider in OnLayers(layerMask))
            {
                collider.GetBounds(out Vector2 center, out Vector2 half);
                float enter = 0f, leave = 1f;
                bool crosses = Slab(start.x, end.x, center.x, half.x, ref enter, ref leave) && Slab(start.y, end.y, center.y, half.y, ref enter, ref leave);
                if (crosses && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = collider;
                }
            }
            return hit;
        }

        // Every collider on the mask's layers within the radius.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            OnLayers(layerMask).Where(collider =>
            {
                collider.GetBounds(out Vector2 center, out Vector2 half);
                float dx = Math.Max(MathF.Abs(point.x - center.x) - half.x, 0f), dy = Math.Max(MathF.Abs(point.y - center.y) - half.y, 0f);
                return dx * dx + dy * dy <= radius * radius;
            }).ToArray();

        private static IEnumerable<Collider2D> OnLayers(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

        private static bool Slab(float from, float to, float center, float half, ref float enter, ref float leave)
        {
            float d = to - from;
            if (MathF.Abs(d) < 1e-6f)
            {
                return MathF.Abs(from - center) <= half;
            }
            float a = (center - half - from) / d, b = (center + half - from) / d;
            enter = Math.Max(enter, Math.Min(a, b));
            leave = Math.Min(leave, Math.Max(a, b));
            return enter <= leave;
        }

        internal static void Step()
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.velocity += gravity * body.gravityScale * Time.deltaTime;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
            }
            Collider2D[] colliders = Object.FindObjectsOfType<Collider2D>();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if (bodyA == bodyB)
                    {
                        continue; // both static, or one body
                    }
                    a.GetBounds(out Vector2 centerA, out Vector2 halfA);
                    b.GetBounds(out Vector2 centerB, out Vector2 halfB);
                    float overlapX = halfA.x + halfB.x - MathF.Abs(centerA.x - centerB.x);
                    float overlapY = halfA.y + halfB.y - MathF.Abs(centerA.y - centerB.y);
                    if (overlapX <= -ContactGap || overlapY <= -ContactGap)
                    {
                        continue;
                    }
                    touching.Add((a, b));
                    if (overlapX > 0f && overlapY > 0f)
                    {
                        bool alongX = overlapX < overlapY;
                        float side = (alongX ? centerA.x - centerB.x : centerA.y - centerB.y) >= 0f ? 1f : -1f;
                        float depth = alongX ? overlapX : overlapY;
                        float shareA = bodyA == null ? 0f : bodyB == null ? 1f : 0.5f;
                        Push(bodyA, alongX, side * depth * shareA);
                        Push(bodyB, alongX, -side * depth * (1f - shareA));
                    }
                }
            }
            // OnCollisionStay2D is never sent, unlike Unity, which sends it on each step while
            // contact lasts.
            foreach ((Collider2D a, Collider2D b) in touching.Where(pair => !contacts.Contains(pair)).ToList())
            {
                Tell(a, b, "OnCollisionEnter2D");
                Tell(b, a, "OnCollisionEnter2D");
            }
            foreach ((Collider2D a, Collider2D b) in contacts.Where(pair => !touching.Contains(pair)).ToList())
            {
                Tell(a, b, "OnCollisionExit2D");
                Tell(b, a, "OnCollisionExit2D");
            }
            contacts = touching;
        }

        // Moves the body out by distance along the axis and stops its velocity into the other.
        private static void Push(Rigidbody2D body, bool alongX, float distance)
        {
            if (body == null || distance == 0f)
            {
                return;
            }
            Vector3 position = body.transform.position;
            if (alongX)
            {
                position.x += distance;
                body.velocity.x = body.velocity.x * distance < 0f ? 0f : body.velocity.x;
            }
            else
            {
                position.y += distance;
                body.velocity.y = body.velocity.y * distance < 0f ? 0f : body.velocity.y;
            }
            body.transform.position = position;
        }

        private static void Tell(Collider2D to, Collider2D other, string message)
        {
            foreach (MonoBehaviour behaviour in to.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                // A handler declared without the Collision2D parameter still gets it, so Invoke
                // throws; Unity calls such a handler with no argument.
                PlayerLoop.Send(behaviour, message, new Collision2D { collider = other });
            }
        }
    }
}
