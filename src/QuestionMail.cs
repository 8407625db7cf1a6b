/*
 * Shows a mail that carries a question and sends the player's answer to the server. Init reads the
 * mail's text as JSON for a QuestionBean, fills the texts, and builds one of three reply areas
 * chosen by the question type: free text for 0, short options for 1, long options for 2. The send
 * button calls CheckAnswer, which checks the reply and then AnswerSend posts it. AnswerBack marks
 * the mail answered. Clean removes the built options or clears the reply before the popup is
 * hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]	
public class QuestionMail : MonoBehaviour
{
	[SerializeField] private Text txtTitle;
	[SerializeField] private Text txtTime;
	[SerializeField] private Text txtInfo;
	[SerializeField] private Text txtQuestion;
	[SerializeField] private Text txtReply;
	[SerializeField] private RectTransform contentRt;
	[SerializeField] private RectTransform optionsShortRt;
	[SerializeField] private RectTransform optionsLongRt;
	[SerializeField] private GameObject optionShortGo;
	[SerializeField] private GameObject optionLongGo;
	[SerializeField] private GameObject reply1Go;
	[SerializeField] private GameObject reply2Go;
	[SerializeField] private GameObject reply3Go;
	[SerializeField] private GameObject sendGo;
	[SerializeField] private GameObject finishGo;
	[SerializeField] private RectTransform topImg;
	[SerializeField] private RectTransform bottomImg;
	[SerializeField] private LayoutElement infoLe;
	[SerializeField] private LayoutElement questionLe;
	[SerializeField] private LayoutElement replyLe;
	[SerializeField] private LayoutElement sendLe;

	private MailBean mailBean;
	private QuestionBean questionBean;
	private List<QuestionItem> optionList;
	private List<string> answers;

	private static Action<BackBean> bon;

	/// <summary>
	/// The read record and the state change run before the mail text is parsed. A mail value of "0"
	/// means not yet answered, so only then is the send button shown instead of the finished one.
	/// </summary>
	public void Init(MailBean mailBean, MailButtonScr mailBtn)
	{
		InitUI();
		this.mailBean = mailBean;
		RecordRead();
		MailSystemMgr.Instance.ChangeMailState(mailBtn);
		questionBean = JsonUtility.FromJson<QuestionBean>(mailBean.text);
		contentRt.anchoredPosition = Vector2.zero;
		txtTitle.text = mailBean.title;
		txtTime.text = DataString(mailBean.time);
		txtInfo.text = questionBean.text;
		txtQuestion.text = questionBean.question;
		sendGo.SetActive(mailBean.value == "0");
		finishGo.SetActive(mailBean.value != "0");
		switch (questionBean.type)
		{
			case 0:
				InitInputField();
				break;
			case 1:
				InitOptionShort();
				break;
			case 2:
				InitOptionLong();
				break;
		}
	}

	/// <summary>
	/// With Rate 1 the top and bottom bars keep a 480:43 shape across the game width. For example,
	/// a width of 1920 gives a height of 172. With Rate -1 the content is at least one game height
	/// tall.
	/// </summary>
	private void InitUI()
	{
		if (RateAdaptation.Instance.Rate == 1)
		{
			topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
			bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
			infoLe.preferredWidth = 1550;
			questionLe.preferredWidth = 1550;
			replyLe.preferredWidth = 1550;
			sendLe.preferredWidth = 1550;
		}
		else if (RateAdaptation.Instance.Rate == -1)
		{
			contentRt.gameObject.GetComponent<LayoutElement>().minHeight = RateAdaptation.Instance.GameHeight;
		}
	}

	/// <summary>
	/// Only a mail in state 1 sends a mail_edit request, with value 0 and the mail id as the
	/// message. Its reply goes to boo.
	/// </summary>
	private void RecordRead()
	{
		if (mailBean.state == 1)
		{
			NormalInfoSend normalInfo = new NormalInfoSend();
			normalInfo.value = 0;
			normalInfo.msg = mailBean.mailId.ToString();
			string jsonStr = JsonUtility.ToJson(normalInfo);
			NetWork.Instance.NetWortRequest("mail_edit", jsonStr, x => boo(x));
		}
	}

	/// <summary>
	/// Turns milliseconds since the Unix epoch into a UTC time, then shifts it back by the gap
	/// between server time and local DateTime.Now. If the server is two hours ahead, the shown time
	/// is two hours earlier. If the day of the month differs from today's, it returns month and
	/// day, otherwise hour and minutes.
	/// </summary>
	private string DataString(long dataTimeSpan)
	{
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dataTimeSpan);
		TimeSpan ts = NetWork.Instance.SystemTime - dateTime;
		TimeSpan timeSpan = NetWork.Instance.SystemTime - DateTime.Now;
		DateTime dateNow = dateTime - timeSpan;
		if (dateNow.Day != DateTime.Now.Day)
		{
			DateTime dateNowIn = dateTime - timeSpan;
			return dateNowIn.ToString("MMM dd");
		}
		else
		{
			DateTime dateNowIn = dateTime - timeSpan;
			return dateNowIn.ToString("H:mm");
		}
	}

	private void InitInputField()
	{
		reply1Go.SetActive(true);
		reply2Go.SetActive(false);
		reply3Go.SetActive(false);
		txtReply.text = string.Empty;
	}

	/// <summary>
	/// Options that are null or empty get no item, so optionList holds only the options that are
	/// shown.
	/// </summary>
	private void InitOptionShort()
	{
		reply1Go.SetActive(false);
		reply2Go.SetActive(true);
		reply3Go.SetActive(false);
		optionList = new List<QuestionItem>();
		for (int i = 0; i < questionBean.options.Length; i++)
		{
			if (!string.IsNullOrEmpty(questionBean.options[i]))
			{
				GameObject go = Instantiate(optionShortGo, optionsShortRt);
				QuestionItem item = go.GetComponent<QuestionItem>();
				item.Init(questionBean.options[i]);
				optionList.Add(item);
			}
		}
	}

	private void InitOptionLong()
	{
		reply1Go.SetActive(false);
		reply2Go.SetActive(false);
		reply3Go.SetActive(true);
		optionList = new List<QuestionItem>();
		for (int i = 0; i < questionBean.options.Length; i++)
		{
			if (!string.IsNullOrEmpty(questionBean.options[i]))
			{
				GameObject go = Instantiate(optionLongGo, optionsLongRt);
				QuestionItem item = go.GetComponent<QuestionItem>();
				item.Init(questionBean.options[i]);
				optionList.Add(item);
			}
		}
	}

	private void Clean()
	{
		switch (questionBean.type)
		{
			case 0:
				txtReply.text = string.Empty;
				break;
			case 1:
				CleanCell(optionsShortRt);
				break;
			case 2:
				CleanCell(optionsLongRt);
				break;
		}
	}

	/// <summary>
	/// Children are collected first and destroyed afterwards rather than during the loop over the
	/// transform.
	/// </summary>
	private void CleanCell(RectTransform parentRt)
	{
		List<GameObject> objects = new List<GameObject>();
		foreach (RectTransform item in parentRt)
		{
			objects.Add(item.gameObject);
		}
		for (int i = 0; i < objects.Count; i++)
		{
			Destroy(objects[i]);
		}
	}

	/// <summary>
	/// The numbers sent are 1-based positions in optionList, not in the raw options. With options
	/// A, empty, C, picking C sends "2". An empty reply or no picked option shows hint 14030 and
	/// sends nothing.
	/// </summary>
	private void CheckAnswer()
	{
		if (questionBean.type == 0)
		{
			if (IsNull(txtReply.text))
			{
				GuideMgr.Instance.LightHint(14030);
				return;
			}
		}
		else
		{
			answers = new List<string>();
			for (int i = 0; i < optionList.Count; i++)
			{
				if (optionList[i].State)
				{
					answers.Add((i + 1).ToString());
				}
			}
			if (answers.Count <= 0)
			{
				GuideMgr.Instance.LightHint(14030);
				return;
			}
		}
		AnswerSend();
	}

	/// <summary>
	/// Returns true for an empty string or one holding only spaces, newlines, carriage returns and
	/// tabs.
	/// </summary>
	private bool IsNull(string str)
	{
		bool result = true;
		for (int i = 0; i < str.Length; i++)
		{
			if (str[i] != ' ' && str[i] != '\n' && str[i] != '\r' && str[i] != '\t')
			{
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Both fields are always filled. For a text question that never built answers, the list is an
	/// empty array. For option questions the text is whatever txtReply holds.
	/// </summary>
	private void AnswerSend()
	{
		AnswerQuestionSend answerSend = new AnswerQuestionSend();
		answerSend.questionId = questionBean.questionId;
		answerSend.type = questionBean.type;
		answerSend.answerText = txtReply.text;
		answerSend.answerList = answers == null ? new string[0] : answers.ToArray();
		string jsonString = JsonUtility.ToJson(answerSend);
		NetWork.Instance.NetWortRequest("answer_question", jsonString, AnswerBack);
	}

	/// <summary>
	/// A negative resultCode leaves the mail unanswered with no popup. Otherwise value becomes "1",
	/// so Init shows the finished state next time, and closing the popup cleans up and hides this
	/// view.
	/// </summary>
	private void AnswerBack(BackBean bean)
	{
		AnswerQuestionBack answerBack = JsonUtility.FromJson<AnswerQuestionBack>(bean.back);
		if (answerBack.resultCode >= 0)
		{
			mailBean.value = "1";
			CommonPopupMgr.Instance.ShowPopup(13094, 13107, 12001, () =>
			{
				Clean();
				MainUI.Instance.HidePopup(gameObject);
			});
		}
	}

	/// <summary>
	/// Emoji are filtered out of the keyboard result before it becomes the reply.
	/// </summary>
	private void InputReply()
	{
		KeyboardPlugin.Instance.OpenKeyboard((txt) =>
		{
			txtReply.text = GlobalTools.FilterEmoji(txt);
		}, txtReply.text, true, 512);
	}

	public void OnCheckReply()
	{
		MusicTool.Instance.PlaySound();
		InputReply();
	}

	public void OnCheckSend()
	{
		MusicTool.Instance.PlaySound();
		CheckAnswer();
	}

	public void OnCheckClose()
	{
		MusicTool.Instance.PlaySound();
		Clean();
		MainUI.Instance.HidePopup(gameObject);
	}

	private static void boo(BackBean x)
	{
	}
}
