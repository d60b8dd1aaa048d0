// Stand-in for UnityEngine's 2D physics: colliders as world-space shapes, point and ray queries against them, rigidbodies that hold what is set; LineUtility.Simplify.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs.Engine;

namespace UnityEngine
{
    /// <summary>A 2D collider: a shape in the object's local space (offset, then the transform), tested by Physics2D's queries.</summary>
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 _offset;
        [SerializeField] private bool _isTrigger;

        public bool isTrigger { get { return _isTrigger; } set { _isTrigger = value; } }

        /// <summary>The shape's outlines in the collider's local space (before offset and transform).</summary>
        internal abstract IEnumerable<Vector2[]> LocalPaths();

        internal IEnumerable<Vector2[]> WorldPaths()
        {
            foreach (Vector2[] path in LocalPaths())
            {
                var world = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++) world[i] = transform.TransformPoint(path[i] + _offset);
                yield return world;
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            bool inside = false;
            foreach (Vector2[] path in WorldPaths())
            {
                if (Contains(path, point)) inside = !inside;
            }
            return inside;
        }

        private static bool Contains(Vector2[] poly, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                if ((poly[i].y > p.y) != (poly[j].y > p.y)
                    && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The distance along a 2D ray at which it enters the shape (0 when it starts inside), or -1.</summary>
        internal float Cast(Vector2 origin, Vector2 direction, float distance, out Vector2 normal)
        {
            normal = -direction;
            if (OverlapPoint(origin)) return 0f;
            if (direction.sqrMagnitude < 1E-12f) return -1f;
            float best = float.PositiveInfinity;
            foreach (Vector2[] path in WorldPaths())
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[j], edge = path[i] - path[j];
                    float denom = direction.x * edge.y - direction.y * edge.x;
                    if (Math.Abs(denom) < 1E-12f) continue;
                    Vector2 d = a - origin;
                    float t = (d.x * edge.y - d.y * edge.x) / denom;
                    float u = (d.x * direction.y - d.y * direction.x) / denom;
                    if (t >= 0f && t <= distance && u >= 0f && u <= 1f && t < best)
                    {
                        best = t;
                        normal = new Vector2(edge.y, -edge.x).normalized;
                        if (Vector2.Dot(normal, direction) > 0f) normal = -normal;
                    }
                }
            }
            return float.IsPositiveInfinity(best) ? -1f : best;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [Serializable]
        private class Path
        {
            public Vector2[] points = new Vector2[0];
        }

        [SerializeField] private List<Path> _paths = new List<Path> { new Path { points = new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } } };

        public int pathCount
        {
            get { return _paths.Count; }
            set
            {
                value = Math.Max(0, value);
                while (_paths.Count > value) _paths.RemoveAt(_paths.Count - 1);
                while (_paths.Count < value) _paths.Add(new Path());
            }
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            if (index >= _paths.Count) pathCount = index + 1;
            _paths[index].points = (Vector2[])(points ?? new Vector2[0]).Clone();
        }

        public void SetPath(int index, List<Vector2> points) { SetPath(index, points?.ToArray()); }

        internal override IEnumerable<Vector2[]> LocalPaths() { return _paths.Where(p => p.points.Length >= 3).Select(p => p.points); }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 _size = Vector2.one;

        internal override IEnumerable<Vector2[]> LocalPaths()
        {
            Vector2 h = _size * 0.5f;
            yield return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] private float _radius = 0.5f;

        internal override IEnumerable<Vector2[]> LocalPaths()
        {
            // The circle is tested as a 32-sided polygon inscribed in it. Points and rays near the
            // rim can therefore miss where Unity, which uses the true circle, would hit.
            var points = new Vector2[32];
            for (int i = 0; i < points.Length; i++)
            {
                float a = i * Mathf.PI * 2f / points.Length;
                points[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * _radius;
            }
            yield return points;
        }
    }

    /// <summary>A 2D body without simulation: position moves the transform, velocity is held.</summary>
    public sealed class Rigidbody2D : Component
    {
        private Vector2 _velocity;

        public Vector2 position
        {
            get { return transform.position; }
            // Writes the transform at once. Unity's Rigidbody2D.position moves the body, and the
            // transform follows after the next physics step.
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// The velocity is only stored. Nothing here moves the body by it, unlike Unity's
        /// simulation.
        /// </summary>
        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }

        /// <summary>
        /// Moves at once, whereas Unity applies MovePosition during the next physics update.
        /// </summary>
        public void MovePosition(Vector2 position) { this.position = position; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }
        /// <summary>
        /// Unity returns the attached Rigidbody2D's transform when there is one, and the collider's
        /// otherwise. This stub always uses the collider's transform.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    /// <summary>Queries against the enabled colliders of active objects: point tests and rays, nearest first.</summary>
    public class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        public static bool queriesHitTriggers { get; set; } = true;

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return EngineLoop.FindObjects(typeof(Collider2D), false).Cast<Collider2D>()
                .Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && (queriesHitTriggers || !c.isTrigger));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                float t = c.Cast(origin, dir, distance, out Vector2 normal);
                if (t < 0f) continue;
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    point = origin + dir * t,
                    normal = normal,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance,
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Each collider lies in the plane z = its transform's z; a 3D ray hits it where it crosses that plane inside the shape.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                float z = c.transform.position.z;
                float t;
                if (Math.Abs(ray.direction.z) < 1E-6f)
                {
                    if (Math.Abs(ray.origin.z - z) > 1E-4f) continue;
                    t = 0f;
                }
                else
                {
                    t = (z - ray.origin.z) / ray.direction.z;
                }
                if (t < 0f || t > distance) continue;
                Vector3 p = ray.GetPoint(t);
                if (!c.OverlapPoint(p)) continue;
                hits.Add(new RaycastHit2D { collider = c, point = p, normal = -(Vector2)ray.direction, distance = t, fraction = float.IsInfinity(distance) ? 0f : t / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance) { return GetRayIntersectionNonAlloc(ray, results, distance, DefaultRaycastLayers); }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance, int layerMask)
        {
            RaycastHit2D[] hits = GetRayIntersectionAll(ray, distance, layerMask);
            int count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }
    }

    public static class LineUtility
    {
        /// <summary>Ramer-Douglas-Peucker: keeps the points that stray more than tolerance from the simplified line.</summary>
        public static void Simplify(List<Vector2> points, float tolerance, List<Vector2> simplifiedPoints)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            if (simplifiedPoints == null) throw new ArgumentNullException(nameof(simplifiedPoints));
            var keep = new List<int>();
            SimplifyIndices(points.Select(p => (Vector3)p).ToList(), tolerance, keep);
            simplifiedPoints.Clear();
            foreach (int i in keep) simplifiedPoints.Add(points[i]);
        }

        private static void SimplifyIndices(List<Vector3> points, float tolerance, List<int> keep)
        {
            if (points.Count == 0) return;
            if (points.Count < 3)
            {
                for (int i = 0; i < points.Count; i++) keep.Add(i);
                return;
            }
            var marked = new bool[points.Count];
            marked[0] = marked[points.Count - 1] = true;
            var stack = new Stack<(int, int)>();
            stack.Push((0, points.Count - 1));
            while (stack.Count > 0)
            {
                var (first, last) = stack.Pop();
                float maxDistance = 0f;
                int index = -1;
                for (int i = first + 1; i < last; i++)
                {
                    float d = DistanceToSegment(points[i], points[first], points[last]);
                    if (d > maxDistance)
                    {
                        maxDistance = d;
                        index = i;
                    }
                }
                if (index >= 0 && maxDistance > tolerance)
                {
                    marked[index] = true;
                    stack.Push((first, index));
                    stack.Push((index, last));
                }
            }
            for (int i = 0; i < marked.Length; i++)
            {
                if (marked[i]) keep.Add(i);
            }
        }

        private static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float sq = ab.sqrMagnitude;
            if (sq < 1E-12f) return (p - a).magnitude;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / sq);
            return (p - (a + ab * t)).magnitude;
        }
    }
}
