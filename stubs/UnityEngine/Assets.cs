// Stand-in for the engine's asset types: Sprite, Texture, Texture2D, Shader, Font, Bounds (they hold what is set).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is stored exactly as given and later read as pixels; Unity's Sprite.Create
            // takes a pivot normalized to the rect, with (0.5, 0.5) as the centre, and reports it
            // back in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }

        /// <summary>One outline: the sprite's rectangle.</summary>
        public int GetPhysicsShapeCount()
        {
            return rect.width > 0f && rect.height > 0f ? 1 : 0;
        }

        public int GetPhysicsShape(int shapeIdx, System.Collections.Generic.List<Vector2> physicsShape)
        {
            Vector2[] shape = PhysicsShape(shapeIdx);
            physicsShape.Clear();
            physicsShape.AddRange(shape);
            return shape.Length;
        }

        private Vector2[] PhysicsShape(int shapeIdx)
        {
            if (shapeIdx < 0 || shapeIdx >= GetPhysicsShapeCount()) throw new System.IndexOutOfRangeException("shapeIdx is out of range.");
            float ppu = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            float x0 = -pivot.x / ppu, y0 = -pivot.y / ppu, x1 = (rect.width - pivot.x) / ppu, y1 = (rect.height - pivot.y) / ppu;
            return new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
        }
    }

    public class Shader : Object
    {
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Font : Object { }

    [System.Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }
}
