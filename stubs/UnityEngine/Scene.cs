// Stand-in for UnityEngine's values and for what the engine would draw, play or simulate: sound, gizmos,
// animation, physics, materials, fog and camera keep the values the code sets and log what they were told.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This has no fields here, unlike Unity's Vector2 with x and y.
    /// </summary>
    public struct Vector2
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3(0, 0, 0);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString()
        {
            return string.Format("({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static readonly Color gray = new Color(0.5f, 0.5f, 0.5f, 1);
        public static readonly Color white = new Color(1, 1, 1, 1);

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// This stub compares the floats exactly, whereas Unity's Color == tolerates tiny
        /// differences through Vector4 equality.
        /// </summary>
        public static bool operator ==(Color lhs, Color rhs)
        {
            return lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Color && this == (Color)other;
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Max(0, Math.Min(1, t));
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }
    }

    public static class Random
    {
        private static System.Random mRandom = new System.Random();

        public static int Range(int min, int max)
        {
            // System.Random throws when min is greater than max, whereas Unity's Range does not
            // throw.
            return mRandom.Next(min, max);
        }
    }

    public static class Input
    {
        // Where the touch is; the test or the example moves it.
        public static Vector3 mousePosition;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    public class Collider : Behaviour
    {
    }

    public class BoxCollider : Collider
    {
    }

    public class CharacterController : Collider
    {
        public float height = 2;
    }

    public class Collision
    {
    }

    public static class Physics
    {
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            // This stub only logs, whereas Unity changes how the two colliders collide.
            Debug.Log(string.Format("[Physics] ignore collision {0} {1}: {2}", collider1.gameObject.name, collider2.gameObject.name, ignore));
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0)
        {
            // This stub only logs and ignores stateNameHash and layer, whereas Unity switches the
            // animator to that state.
            Debug.Log(string.Format("[Animator] {0} plays {1} from {2}", gameObject.name, runtimeAnimatorController == null ? "nothing" : runtimeAnimatorController.name, normalizedTime));
        }
    }

    /// <summary>
    /// This derives from Object here, whereas Unity's StateMachineBehaviour derives from
    /// ScriptableObject.
    /// </summary>
    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom,
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioRolloffMode rolloffMode;

        /// <summary>
        /// This stub only logs, whereas Unity plays the clip through the audio system.
        /// </summary>
        public void Play()
        {
            Debug.Log("[Audio] play " + (clip == null ? "nothing" : clip.name));
        }

        public void Stop()
        {
            Debug.Log("[Audio] stop " + (clip == null ? "nothing" : clip.name));
        }
    }

    public static class RenderSettings
    {
        private static float mFogStartDistance;
        private static float mFogEndDistance = 300;
        private static Color mFogColor = Color.gray;

        public static float fogStartDistance
        {
            get { return mFogStartDistance; }
            set { mFogStartDistance = value; Debug.Log("[Render] fog start " + value); }
        }

        public static float fogEndDistance
        {
            get { return mFogEndDistance; }
            set { mFogEndDistance = value; Debug.Log("[Render] fog end " + value); }
        }

        public static Color fogColor
        {
            get { return mFogColor; }
            set { mFogColor = value; Debug.Log("[Render] fog color " + value); }
        }
    }

    public class Camera : Behaviour
    {
        private Color mBackgroundColor;

        public static Camera main
        {
            get
            {
                foreach (GameObject root in Engine.mRoots)
                {
                    foreach (Camera camera in root.GetComponentsInChildren<Camera>(false))
                    {
                        if (camera.enabled && camera.gameObject.tag == "MainCamera")
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        public Color backgroundColor
        {
            get { return mBackgroundColor; }
            set { mBackgroundColor = value; Debug.Log("[Camera] background " + value); }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This stub always returns a new shader, whereas Unity returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Shader mShader;

        public Shader shader
        {
            get { return mShader; }
            set { mShader = value; Debug.Log("[Material] shader " + value.name); }
        }

        public void SetVector(string name, Vector4 value)
        {
            // This stub only logs and does not keep the value, whereas Unity stores it for
            // rendering and for GetVector.
            Debug.Log(string.Format("[Material] {0} = {1}", name, value));
        }
    }

    public static class Gizmos
    {
        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
            Debug.Log(string.Format("[Gizmos] icon {0} at {1}", name, center));
        }
    }
}
