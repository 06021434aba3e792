// Stand-in for Unity's engine (UnityEngine.Input, Touch, TouchPhase, KeyCode): there is no
// screen to touch, no keyboard and no mouse: no touches or keys but those a host or test makes
// for the next frame (StandInTouch, StandInPressKey), no buttons down, the mouse at the origin,
// axes and the accelerometer at rest.
namespace UnityEngine
{
    public static partial class Input
    {
        static Touch[] s_touches = new Touch[0];
        static int s_touchFrame = -1;
        static KeyCode s_key;
        static int s_keyFrame = -1;

        /// <summary>
        /// Stand-in only: a key pressed in the next frame (down in that frame).
        /// </summary>
        public static void StandInPressKey(KeyCode key)
        {
            s_key = key;
            s_keyFrame = Time.frameCount + 1;
        }

        /// <summary>
        /// Stand-in only: fingers that touch the middle of the screen in the next frame.
        /// </summary>
        public static void StandInTouch(int fingers)
        {
            s_touches = new Touch[fingers];
            for (int i = 0; i < fingers; i++)
            {
                s_touches[i] = new Touch { fingerId = i, position = new Vector2(Screen.width / 2f, Screen.height / 2f), phase = TouchPhase.Began, tapCount = 1 };
            }
            s_touchFrame = Time.frameCount + 1;
        }

        /// <summary>
        /// Stand-in only: fingers on the screen at the given points in the next frame (called
        /// frame after frame, a drag or a pinch).
        /// </summary>
        public static void StandInTouch(params Vector2[] positions)
        {
            s_touches = new Touch[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                s_touches[i] = new Touch { fingerId = i, position = positions[i], phase = TouchPhase.Moved };
            }
            s_touchFrame = Time.frameCount + 1;
        }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch[] touches
        {
            get { return Time.frameCount == s_touchFrame ? s_touches : new Touch[0]; }
        }

        public static bool touchPressureSupported
        {
            get { return false; }
        }

        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        public static Vector2 mouseScrollDelta
        {
            get { return Vector2.zero; }
        }

        public static Vector3 acceleration
        {
            get { return Vector3.zero; }
        }

        /// <summary>
        /// A touch by index; with no touches, any index is out of range.
        /// </summary>
        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return GetKeyDown(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == s_key && Time.frameCount == s_keyFrame;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public int tapCount { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Escape = 27,
        JoystickButton0 = 330
    }
}
