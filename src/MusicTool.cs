/*
 * Persistent audio singleton: one AudioSource plays background music and the other a click sound,
 * each gated by a per-account on/off switch kept in PlayerPrefs under keys built from the saved
 * lastID.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicTool : MonoBehaviour
{
    public static MusicTool Instance { get; private set; }
    public bool sound = true;//播放声音

    [SerializeField]
    private List<AudioClip> audioList;
    [SerializeField]
    private AudioSource audioSource1;//播放背景音乐
    [SerializeField]
    private AudioSource audioSource2;//播放其他音效

    private void Awake()
    {
        // A second copy created by a later scene load is destroyed at once, so only the first
        // instance survives.
        if (Instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    private void OnEnable()
    {
        // Keys are lastID plus a suffix, e.g. lastID 5 gives "5music"; a missing key defaults to
        // 1, meaning on.
        audioPlaying = PlayerPrefs.GetInt(PlayerPrefs.GetInt("lastID", 0) + "music", 1) == 1 ? true : false;
        sound = PlayerPrefs.GetInt(PlayerPrefs.GetInt("lastID", 0) + "sound", 1) == 1 ? true : false;
    }

    public bool audioPlaying { set { if (value) { if (!audioSource1.isPlaying) audioSource1.Play(); } else audioSource1.Stop(); } }
    public MusicType setAudio1Clip { set { audioSource1.clip = audioList[(int)value]; } }

    /// <summary>
    /// audio1播放背景音乐
    /// </summary>
    public void PlayBackMusic(int index)
    {
        // Reads the preference directly, so with music switched off the current clip is left
        // untouched.
        if (PlayerPrefs.GetInt(PlayerPrefs.GetInt("lastID", 0) + "music", 1) == 1)
        {
            audioSource1.Stop();
            audioSource1.clip = audioList[index];
            audioSource1.Play();
        }
    }

    /// <summary>
    /// audio2播放音效
    /// </summary>
    public void PlaySound()
    {
        if (!sound) return;
        // A click while the sound is still playing is ignored rather than restarting it.
        if (audioSource2.isPlaying) return;
        audioSource2.Play();
    }
}
