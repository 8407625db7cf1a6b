// Stand-in for UnityEngine.Camera: a pinhole or orthographic projection over plain values; Render draws nothing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public int renderCount { get; private set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        /// <summary>
        /// Unlike Unity's, aspect here has no setter, and there is no viewport rect, so pixel sizes
        /// are always the whole target texture or screen.
        /// </summary>
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (o is Camera c && c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Unity's allCameras holds only enabled cameras; this stub also returns disabled ones.
        /// </summary>
        public static Camera[] allCameras => Array.ConvertAll(FindObjectsOfType(typeof(Camera)), o => (Camera)o);

        // Half the height of the view at distance 1 (or the orthographic half height).
        float HalfHeight(float z) => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0) * z;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformDirection(p - transform.position);
            float h = HalfHeight(l.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(l.x / (2f * h * aspect) + 0.5f, l.y / (2f * h) + 0.5f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z);
            var l = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
            return transform.position + transform.TransformDirection(l);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);

        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane)), transform.forward);
            Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));

        // Nothing is drawn; the count lets a run see that a render was asked for.
        public void Render() => renderCount++;
    }
}
