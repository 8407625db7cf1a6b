// Stand-in for the Java class com.unity3d.player.UnityPlayer: hands out the current activity.
namespace PhoneSdk
{
    public class UnityPlayer
    {
        public const string JavaClass = "com.unity3d.player.UnityPlayer";

        public static Activity currentActivity { get; } = new Activity();
    }
}
