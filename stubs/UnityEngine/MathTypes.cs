// Stand-in for UnityEngine's remaining math and layout value types: Matrix4x4, Ray, AnimationCurve/Keyframe/WrapMode, RectOffset, PropertyName.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            float xx = x * x * 2f, yy = y * y * 2f, zz = z * z * 2f;
            float xy = x * y * 2f, xz = x * z * 2f, yz = y * z * 2f;
            float wx = w * x * 2f, wy = w * y * 2f, wz = w * z * 2f;
            var m = new Matrix4x4
            {
                m00 = (1f - yy - zz) * s.x, m01 = (xy - wz) * s.y, m02 = (xz + wy) * s.z, m03 = pos.x,
                m10 = (xy + wz) * s.x, m11 = (1f - xx - zz) * s.y, m12 = (yz - wx) * s.z, m13 = pos.y,
                m20 = (xz - wy) * s.x, m21 = (yz + wx) * s.y, m22 = (1f - xx - yy) * s.z, m23 = pos.z,
                m33 = 1f,
            };
            return m;
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!this[i].Equals(other[i])) return false;
            }
            return true;
        }

        public override bool Equals(object other) { return other is Matrix4x4 m && Equals(m); }

        public override int GetHashCode()
        {
            int h = 0;
            for (int i = 0; i < 16; i++) h = (h * 31) ^ this[i].GetHashCode();
            return h;
        }
    }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }

        public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
    }

    /// <summary>
    /// Unity's WrapMode also has Default (0), Once (1, the same value as Clamp) and ClampForever
    /// (8); those names are absent here.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Keys can only be built through the property setters, because this stub has no
        /// constructors; Unity's Keyframe also has Keyframe(time, value) and Keyframe(time, value,
        /// inTangent, outTangent), plus weight fields that this stub does not model.
        /// </summary>
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    /// <summary>A curve of keyframes evaluated with Hermite interpolation between keys, wrapped by pre/postWrapMode.</summary>
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] private List<Keyframe> m_Curve = new List<Keyframe>();
        [SerializeField] private WrapMode m_PreInfinity = WrapMode.Clamp;
        [SerializeField] private WrapMode m_PostInfinity = WrapMode.Clamp;

        /// <summary>
        /// Unity also offers AnimationCurve(params Keyframe[]), a keys property, AddKey and length.
        /// Here the key list is only filled by deserialization, so a curve created in code stays
        /// empty and Evaluate returns 0.
        /// </summary>
        public AnimationCurve() { }

        public WrapMode preWrapMode { get { return m_PreInfinity; } set { m_PreInfinity = value; } }
        public WrapMode postWrapMode { get { return m_PostInfinity; } set { m_PostInfinity = value; } }

        public float Evaluate(float time)
        {
            if (m_Curve.Count == 0) return 0f;
            if (m_Curve.Count == 1) return m_Curve[0].value;
            float start = m_Curve[0].time, end = m_Curve[m_Curve.Count - 1].time, span = end - start;
            if (time < start) time = Wrap(time, start, span, m_PreInfinity);
            else if (time > end) time = Wrap(time, start, span, m_PostInfinity);
            if (time <= start) return m_Curve[0].value;
            if (time >= end) return m_Curve[m_Curve.Count - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe a = m_Curve[i - 1], b = m_Curve[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
            // Unity treats an infinite tangent as a step that holds the earlier key's value. This
            // stub puts every tangent straight into the Hermite terms, so a key with an infinite
            // tangent gives an infinite or NaN result instead.
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    return start + Mathf.PingPong(time - start, span);
                default:
                    return time;
            }
        }

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null) || other.m_Curve.Count != m_Curve.Count) return false;
            for (int i = 0; i < m_Curve.Count; i++)
            {
                if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            }
            return m_PreInfinity == other.m_PreInfinity && m_PostInfinity == other.m_PostInfinity;
        }

        public override bool Equals(object o) { return o is AnimationCurve c && Equals(c); }
        public override int GetHashCode() { return m_Curve.Count; }
    }

    /// <summary>Offsets of a rectangle's edges (layout padding and margins).</summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int right { get { return m_Right; } set { m_Right = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
        public int bottom { get { return m_Bottom; } set { m_Bottom = value; } }

        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", m_Left, m_Right, m_Top, m_Bottom); }
    }

    /// <summary>A name used as a key (exposed references, animation properties); equal names are equal.</summary>
    [Serializable]
    public struct PropertyName : IEquatable<PropertyName>
    {
        /// <summary>
        /// Unity's PropertyName has a PropertyName(string) constructor and an implicit conversion
        /// from string. This stub has neither, so the name can only come from deserialization, and
        /// a default value equals one whose name is empty.
        /// </summary>
        [SerializeField] private string m_Name;

        public bool Equals(PropertyName other) { return (m_Name ?? "") == (other.m_Name ?? ""); }
        public override bool Equals(object other) { return other is PropertyName p && Equals(p); }
        public override int GetHashCode() { return (m_Name ?? "").GetHashCode(); }
        public override string ToString() { return m_Name ?? ""; }
    }
}
