/*
 * Plays a list of sprites on the attached Image frame by frame. Awake selects the optional list
 * and pauses; Start either begins with a random wait, in periodic mode, or plays at once. Update
 * advances one frame every 1/FPS seconds, stops after the last frame, and in periodic mode with
 * rewind enabled restarts after TotalWaitTime. SwitchSpriteFrames swaps between the two lists
 * while keeping the current index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix]
[RequireComponent(typeof(Image))]
public class UGUISpriteAnimation : MonoBehaviour
{
    Image ImageSource;
    int mCurFrame = 0;
    float mDelta = 0;
    public float FPS = 20;

    public List<Sprite> optionalSpriteFrames;
    public List<Sprite> requireSpriteFrames;

    public float TotalWaitTime = 10;

    public bool isPeriodic = true;
    public bool isRewind = true;
    public bool isSize = true;
    bool isPlay = true;

    public int FrameCount
    {
        get { return SpriteFrames.Count; }
    }

    List<Sprite> SpriteFrames = null;
    bool isOptionalSpriteFrames = false;
    void Awake()
    {
        ImageSource = GetComponent<Image>();
        SpriteFrames = optionalSpriteFrames;
        isOptionalSpriteFrames = true;
        isPlay = false;
    }

    // Use this for initialization
    public void Start()
    {
        SetSprite(mCurFrame);
        if (isPeriodic)
        {
            // A random starting delta staggers instances, so the first rewind comes after
            // TotalWaitTime minus this value.
            mDelta = Random.Range(0, TotalWaitTime);
            isPlay = false;
        }
        else
        {
            mCurFrame = 0;
            mDelta = 0;
            isPlay = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (FrameCount == 0)
        {
            return;
        }
        mDelta += Time.deltaTime;
        // While paused with rewind on, time only accumulates; a non-periodic animation never
        // rewinds here and holds its last frame.
        if (!isPlay && isRewind)
        {
            if (mDelta > TotalWaitTime && isPeriodic)
            {
                Rewind();
            }
            return;
        }

        // At 20 FPS a frame lasts 0.05 seconds; resetting delta to zero drops any time past that.
        if (mDelta > 1f / FPS)
        {
            mDelta = 0;
            mCurFrame += 1;
            if (mCurFrame >= FrameCount)
            {
                mCurFrame = 0;
                mDelta = 0;
                isPlay = false;
            }
            // After wrapping, isPlay is false, so non-periodic playback leaves the last frame
            // shown instead of jumping to frame 0.
            if (isPeriodic || isPlay)
            {
                SetSprite(mCurFrame);
            }
        }
    }

    void SetSprite(int idx)
    {
        if (SpriteFrames != null && idx >= 0 && idx < SpriteFrames.Count)
        {
            if (ImageSource != null)
            {
                ImageSource.sprite = SpriteFrames[idx];
                if (isSize)
                {
                    // Resizes the rect to the sprite's pixel size, so frames of different sizes
                    // change the layout.
                    ImageSource.SetNativeSize();
                }
            }
        }
    }

    public void Rewind()
    {
        mCurFrame = 0;
        isPlay = true;
        mDelta = 0;
        SetSprite(mCurFrame);
    }

    public void SwitchSpriteFrames(bool optional)
    {
        if (isOptionalSpriteFrames == optional)
        {
            return;
        }
        isOptionalSpriteFrames = optional;
        if (isOptionalSpriteFrames)
        {
            SpriteFrames = optionalSpriteFrames;
        }
        else
        {
            SpriteFrames = requireSpriteFrames;
        }
        // The current index carries over; if the new list is shorter, SetSprite's bounds check
        // leaves the image unchanged.
        SetSprite(mCurFrame);
    }
}
