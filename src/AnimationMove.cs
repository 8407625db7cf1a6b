/*
 * Moves a Transform in a straight line from a start point to an end point with a sine
 * ease-in/ease-out, advanced by an Update method the owner must call each frame. start records the
 * endpoints and callback and resets the phase to -π/2. Each Update advances the phase, turns it
 * into a 0..1 rate and places the target. When the target is within one unit of the end, it snaps
 * there, stops and invokes the callback once. pause and resume only toggle isStart, so progress is
 * kept.
 */
using UnityEngine;
using System;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class AnimationMove
{
    float xSpeed = 4f;

    float curDis;
    float dis;
    float acc;
    float animRate;

    Transform target;
    Vector2 startPosition, endPosition;
    bool isLocalPosition;
    Action finishCallback;
    bool isStart = false;

    public void start(Transform target, bool isLocalPosition, Vector2 startPosition, Vector2 endPosition, Action finishCallback, float xSpeed = 4)
    {
        this.target = target;
        this.isLocalPosition = isLocalPosition;
        this.startPosition = startPosition;
        this.endPosition = endPosition;
        this.finishCallback = finishCallback;
        this.xSpeed = xSpeed;

        // At -π/2 the sine is -1, so the rate starts at 0 and reaches 1 at π/2; with the default
        // xSpeed of 4 this half-turn of π takes about 0.79 seconds whatever the distance.
        curDis = -Mathf.PI / 2;
        dis = Vector2.Distance(startPosition, endPosition);
        isStart = true;

    }

    public void pause()
    {
        isStart = false;
    }
    public void resume()
    {
        isStart = true;
    }

    public void Update()
    {
        if (isStart)
        {
            updateAnimationProgress();
            if (isLocalPosition)
            {
                target.localPosition = getAnimationPos();
            }
            else
            {
                target.position = getAnimationPos();
            }

            if (target != null)
            {
                if (isLocalPosition)
                {
                    // Once the rate reaches 1 the position equals the end, so this check always
                    // ends the run; if start equals end it passes on the first frame.
                    if (Vector2.Distance(target.localPosition, endPosition) < 1)
                    {
                        isStart = false;
                        target.localPosition = endPosition;
                        if (finishCallback != null)
                            finishCallback();
                    }
                }
                else
                {
                    if (Vector2.Distance(target.position, endPosition) < 1)
                    {
                        isStart = false;
                        target.position = endPosition;
                        if (finishCallback != null)
                            finishCallback();
                    }
                }
            }
        }
    }

    Vector3 getAnimationPos()
    {
        // Equivalent to start + (end - start) * rate, with z always 0; e.g. start (0,0), end
        // (10,0), rate 0.5 gives (5,0).
        return (startPosition - (startPosition - endPosition).normalized * Vector3.Distance(startPosition, endPosition) * animRate);

    }

    void updateAnimationProgress()
    {
        // The clamp stops the phase at π/2 so the rate never overshoots 1.
        curDis = Mathf.Min(curDis + Time.deltaTime * xSpeed, Mathf.PI / 2);
        animRate = (Mathf.Sin(curDis) + 1) / 2;
    }
}
