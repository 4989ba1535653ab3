// Stand-in for the plugin SDK's AndroidHelper and Unity's AndroidJavaObject: there is no Java VM here.
public static partial class AndroidHelper
{
    public static UnityEngine.AndroidJavaObject getIapManagerAndroidObject() { return new UnityEngine.AndroidJavaObject(); }
}

namespace UnityEngine
{
    public partial class AndroidJavaObject
    {
        /// <summary>No Java class is loaded, so a static field reads as Java's default value.</summary>
        public T GetStatic<T>(string fieldName) { return default(T); }
    }
}
