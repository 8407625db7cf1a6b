// Stand-in for the game's Android activity: its splash picture is already gone.
namespace PhoneSdk
{
    public class Activity
    {
        public bool HidImage() => true;
    }
}
