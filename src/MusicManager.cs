/*
 * Plays a looping background clip and two one-shot interface sounds from a persistent singleton.
 * Start adds three AudioSources to the same GameObject, so PlayPress and PlayClose depend on Start
 * having already run. Before that their sources are still null. Background music is checked
 * against PlayerPrefs only once, in Start. Each one-shot sound re-reads its flag on every call, so
 * a changed sound setting takes effect at once.
 */
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MusicManager : MonoBehaviour
{
    private static MusicManager instance;
    public static MusicManager Instance
    {
        get
        {
            return instance;
        }

        private set
        {
            instance = value;
        }
    }

    public AudioClip menu;
    public AudioClip press;
    public AudioClip close;

    private AudioSource menuAs;
    private AudioSource pressAs;
    private AudioSource closeAs;

    void Awake()
    {
        // A duplicate destroys its own GameObject and returns without registering, so only one set
        // of sources ever plays.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        menuAs = gameObject.AddComponent<AudioSource>();
        menuAs.clip = menu;
        menuAs.loop = true;
        // Music plays when the "musiceState" key is missing or equals 0. Any other value keeps the
        // looping source silent until something else starts it.
        if (!PlayerPrefs.HasKey("musiceState") || PlayerPrefs.GetInt("musiceState") == 0)
        {
            menuAs.Play();
        }

        pressAs = gameObject.AddComponent<AudioSource>();
        pressAs.loop = false;
        pressAs.clip = press;

        closeAs = gameObject.AddComponent<AudioSource>();
        closeAs.loop = false;
        closeAs.clip = close;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayPress()
    {
        // GetInt returns 0 for a missing "soundState" key, so the sound is on by default and any
        // nonzero value mutes it.
        if (PlayerPrefs.GetInt("soundState") == 0)
        {
            pressAs.Play();
        }        
    }

    public void PlayClose()
    {
        if (PlayerPrefs.GetInt("soundState") == 0)
        {
            closeAs.Play();
        }
    }
}
