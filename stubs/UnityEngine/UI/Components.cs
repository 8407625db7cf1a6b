// Stand-in for UnityEngine.ParticleSystem, AudioSource, AudioListener, Renderer and MeshRenderer: state is held, nothing is emitted, heard or drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    // A looping source plays until stopped; any other finishes at the next frame, as its clip holds no sound.
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        int m_StartFrame;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public bool isPlaying { get { return m_Playing && (loop || Time.frameCount == m_StartFrame); } }

        public void Play() { m_Playing = clip != null; m_StartFrame = Time.frameCount; }
        public void Stop() { m_Playing = false; }
    }

    public sealed class AudioListener : Behaviour { }

    public class Renderer : Component
    {
        Material m_Material;

        // Without one set, a renderer has the default material, as in Unity.
        public Material material
        {
            get { if (m_Material == null) m_Material = new Material { name = "Default-Material" }; return m_Material; }
            set { m_Material = value; }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }
}
