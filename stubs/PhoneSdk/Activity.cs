// Stand-in for the game's Android activity: its splash picture is already gone; the phone keyboard that KeyboardPlugin opens hands back what the player types.
using UnityEngine;

namespace PhoneSdk
{
    public class Activity
    {
        /// <summary>What the open keyboard was given ("isMulti-maxLength-text"); null when none is open.</summary>
        public string Keyboard { get; private set; }

        public bool HidImage() => true;

        public void openKeyboard(string info)
        {
            Keyboard = info;
            Debug.Log("[PhoneSdk] keyboard open (" + info + ")");
        }

        /// <summary>The player types the whole text into the open keyboard and confirms: it goes to "KeyboardAndroid".ReceiveInputAction. False when no keyboard is open.</summary>
        public bool Type(string text)
        {
            if (Keyboard == null) return false;
            Keyboard = null;
            GameObject go = GameObject.Find("KeyboardAndroid");
            if (go != null) go.SendMessage("ReceiveInputAction", text);
            return true;
        }
    }
}
