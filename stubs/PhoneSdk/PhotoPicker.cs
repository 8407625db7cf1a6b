// Stand-in for the phone's photo picker that PhotoFromAndroid opens: it hands back the picture file that the run names.
using System;
using UnityEngine;

namespace PhoneSdk
{
    public class PhotoPicker
    {
        /// <summary>The Java class PhotoFromAndroid asks for.</summary>
        public const string JavaClass = "com.photo.PhotoPicker";

        /// <summary>The file the next pick answers; when null, the environment's GAME_PHOTO.</summary>
        public static string File;

        public static void Install()
        {
            AndroidJavaObject.RegisterStandIn(JavaClass, new PhotoPicker());
        }

        /// <summary>
        /// The player "picks" the named file; the answer goes to the caller's object as the file path,
        /// or an empty path (cancelled) when no readable file is named. Size and crop are left to the game.
        /// </summary>
        public void OpenPhoto(string gameObjectName, string methodName, int size, bool isCrop)
        {
            string path = File ?? Environment.GetEnvironmentVariable("GAME_PHOTO");
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                path = string.Empty;
            }
            GameObject go = GameObject.Find(gameObjectName);
            if (go != null)
            {
                go.SendMessage(methodName, path);
            }
        }
    }
}
