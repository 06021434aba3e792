// Stand-in for Unity's engine (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNIHelper):
// the bridge to Java on an Android device, and there is no device here. Calls do nothing and
// answer defaults; an answer of a Java object is another such stand-in object, so a chain of
// calls runs through.
namespace UnityEngine
{
    public partial class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Answer<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Answer<FieldType>();
        }

        static T Answer<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default(T);
        }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static partial class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }
}
