/*
 * Animates a row of star images toward a fractional score. Init picks a random start point just
 * below the target (like) or just above it (unlike). Update then steps `m_f` each frame toward
 * `tianchong`, and Change fills the images to match. Init also shows and plays the like or unlike
 * animations. It then starts a coroutine that, after 0.1 real seconds, plays the matching particle
 * and sets `isStart` again. Every method first hands the call to its XLua hotfix bridge when one
 * is set, skipping the C# body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public class ChangeStarLike : MonoBehaviour
{
	public List<Image> m_list;

	public List<Animation> like_ani;

	public List<Animation> unlike_ani;

	public ParticleSystem likeParticle;

	public ParticleSystem unlikeParticle;

	/// <summary>
	/// Whole part of `m_f`: the index of the partly filled star.
	/// </summary>
	private int xiabiao;

	private float tianchong;

	/// <summary>
	/// Displayed value, moved toward `tianchong` by Update until it reaches it.
	/// </summary>
	private float m_f;

	private float m_random;

	private float changetime;

	private bool islike;

	private Vector3 v3;

	private bool isStart;

	private static XLua.DelegateBridge _c__Hotfix0_ctor;

	private static XLua.DelegateBridge __Hotfix0_Init;

	private static XLua.DelegateBridge __Hotfix0_Update;

	private static XLua.DelegateBridge __Hotfix0_Change;

	private static XLua.DelegateBridge __Hotfix0_ChangeFillAmount;

	private static XLua.DelegateBridge __Hotfix0_PlayParticle;

	private static XLua.DelegateBridge __Hotfix0_PlayAnimation;

	public ChangeStarLike()
	{
		XLua.DelegateBridge delegateBridge = _c__Hotfix0_ctor;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
	}

	public void Init(float tianchong, bool isLike)
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_Init;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp294(this, tianchong, isLike);
			return;
		}
		// The gap between start and target is 0.2–0.3. Each frame moves a hundredth of that gap
		// times the target. Example: gap 0.25 and target 4 give 0.01 per frame, so about 25
		// frames.
		m_random = UnityEngine.Random.Range(0.2f, 0.3f);
		changetime = m_random / 100f;
		this.tianchong = tianchong;
		islike = isLike;
		if (isLike)
		{
			m_f = tianchong - m_random;
		}
		else if (tianchong + m_random > 5f)
		{
			// An unlike start above 5 is capped. For target 4.9 and gap 0.25 the start is 5 and
			// the target drops to 4.75, keeping the same gap.
			m_f = 5f;
			this.tianchong = 5f - m_random;
		}
		else
		{
			m_f = tianchong + m_random;
		}
		isStart = true;
		Change();
		PlayAnimation();
		StartCoroutine(ChangeFillAmount());
	}

	private void Update()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_Update;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
			return;
		}
		if (isStart)
		{
			if (islike)
			{
				m_f += changetime * tianchong / 1f;
				if (m_f >= tianchong)
				{
					m_f = tianchong;
					isStart = false;
				}
			}
			else
			{
				m_f -= changetime * tianchong / 1f;
				if (m_f <= tianchong)
				{
					m_f = tianchong;
					isStart = false;
				}
			}
			Change();
		}
	}

	private void Change()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_Change;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
			return;
		}
		// Example: `m_f` 2.7 fills stars 0 and 1 fully, star 2 to 0.7 and the rest to 0, and moves
		// the unlike particle beside star 2. At `m_f` 5 with five stars no index matches
		// `xiabiao`, so the particle is not moved.
		xiabiao = (int)m_f;
		for (int i = 0; i < m_list.Count; i++)
		{
			if (i < xiabiao)
			{
				m_list[i].fillAmount = 1f;
			}
			else if (i == xiabiao)
			{
				m_list[xiabiao].fillAmount = m_f - (float)xiabiao;
				v3 = m_list[xiabiao].gameObject.GetComponent<RectTransform>().anchoredPosition3D;
				v3.x += 55f;
				v3.y -= 60f;
				unlikeParticle.gameObject.GetComponent<RectTransform>().anchoredPosition3D = v3;
			}
			else
			{
				m_list[i].fillAmount = 0f;
			}
		}
	}

	private IEnumerator ChangeFillAmount()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_ChangeFillAmount;
		if (delegateBridge != null)
		{
			return delegateBridge.__Gen_Delegate_Imp20(this) as IEnumerator;
		}
		return ChangeFillAmountRoutine();
	}

	private IEnumerator ChangeFillAmountRoutine()
	{
		// A realtime wait, so it still elapses while Time.timeScale is 0.
		yield return new WaitForSecondsRealtime(0.1f);
		PlayParticle();
		isStart = true;
	}

	private void PlayParticle()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_PlayParticle;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else if (islike)
		{
			likeParticle.Play();
		}
		else
		{
			unlikeParticle.Play();
		}
	}

	private void PlayAnimation()
	{
		XLua.DelegateBridge delegateBridge = __Hotfix0_PlayAnimation;
		if (delegateBridge != null)
		{
			delegateBridge.__Gen_Delegate_Imp16(this);
		}
		else if (islike)
		{
			// Both loops index both lists with the same counter. Here `unlike_ani` must be at
			// least as long as `like_ani`, and the reverse holds in the other branch.
			for (int i = 0; i < like_ani.Count; i++)
			{
				like_ani[i].gameObject.SetActive(true);
				unlike_ani[i].gameObject.SetActive(false);
			}
			for (int j = 0; j < like_ani.Count; j++)
			{
				like_ani[j].Play("Lighting");
			}
		}
		else
		{
			for (int k = 0; k < unlike_ani.Count; k++)
			{
				like_ani[k].gameObject.SetActive(false);
				unlike_ani[k].gameObject.SetActive(true);
			}
			for (int l = 0; l < unlike_ani.Count; l++)
			{
				unlike_ani[l].Play("Lighting");
			}
		}
	}
}
