/*
 * A Unity debug panel that lets a tester pick a server from a toggle group, switch request
 * encoding and log in with a typed id, keeping the choice in the PlayerPrefs key "DebugInfo" as
 * "server:flag", e.g. "2:1". Start writes defaults on first run and otherwise restores them
 * through setInfo; setServer, encryChange and submitID rewrite the same key so the stored pair
 * follows the toggles. Two timing tests run as coroutines: one gunzips the archives in Files into
 * persistentDataPath, the other hashes the text files in md5File against the Md5 entries of
 * Project.manifest. Both record start times in shared fields that printTime reads.
 */
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System;
using UnityEngine;
using XLua;
using UnityEngine.UI;
using System.Collections.Generic;
using Unity.IO.Compression;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class DebugTool : MonoBehaviour
{
	/// <summary>
	/// Toggles indexed by server; the index is the number stored before the colon and the case
	/// chosen in setServer.
	/// </summary>
	public Toggle[] servers;
	public Toggle encry;
	public InputField input;
	public LoginMgr login;
	public NetWork network;
	public GameObject debugPanel;
	public GameObject TestVersion;
	/// <summary>
	/// Index of the selected server, written into "DebugInfo" by every save; stays 0 until a
	/// selected toggle sets it.
	/// </summary>
	private int myServer;

	/// <summary>
	/// Archives unpacked by UnzipFiles; each output file is named by its position in this array,
	/// not by its name.
	/// </summary>
	private string[] Files = { "ActivityMission.zip",
		"ActivitySpecial.zip",
		"Furniture.zip",
		"FurnitureHotIndex.zip",
		"FurnitureName.zip",
		"Mission.zip",
		"MissionIndex.zip",
		"MissionIndexActivity.zip",
		"MissionSeries.zip",
		"Prize.zip",
		"TextContent_French.zip",
		"TextContent_German.zip",
		"TextContent_Indonesian.zip",
		"TextContent_Italian.zip",
		"TextContent_Japanese.zip",
		"TextContent_Korean.zip",
		"TextContent_Portuguese.zip",
		"TextContent_Russian.zip",
		"TextContent_Spanish.zip",
		"TextContent_Thai.zip",
		"TextContent.zip",
		"TextScene_French.zip",
		"TextScene_German.zip",
		"TextScene_Indonesian.zip",
		"TextScene_Italian.zip",
		"TextScene_Japanese.zip",
		"TextScene_Korean.zip",
		"TextScene_Portuguese.zip",
		"TextScene_Russian.zip",
		"TextScene_Spanish.zip",
		"TextScene_Thai.zip",
		"TextScene.zip",
		"TextServer.zip",
		"TypeIcon.zip" };
	/// <summary>
	/// Names read under "Meta/" by LoadingLocalVerFile; the manifest key for each is "Meta/" plus
	/// the name.
	/// </summary>
	private string[] md5File = { "Achievement.txt",
		"Activity.txt",
		"ActivityBuyItem.txt",
		"ActivityMission.txt",
		"ActivitySpecial.txt",
		"Carrer.txt",
		"Config.txt",
		"DailyTask.txt",
		"DailyTaskActivity.txt",
		"DropFlower.txt",
		"Furniture.txt",
		"FurnitureCareer.txt",
		"FurnitureClass.txt",
		"FurnitureFlower.txt",
		"FurnitureGuide.txt",
		"FurnitureHotIndex.txt",
		"FurnitureName.txt",
		"FurnitureType.txt",
		"LevelPrize.txt",
		"LimitedCondition.txt",
		"LimitedType.txt",
		"Mission.txt",
		"MissionIndex.txt",
		"MissionIndexActivity.txt",
		"MissionSeries.txt",
		"NoticeSign.txt",
		"NoticeSignDouble.txt",
		"PlotChapter.txt",
		"PlotCharacter.txt",
		"PlotDialog.txt",
		"PlotTask.txt",
		"Prize.txt",
		"ShopConvert.txt",
		"ShopRecharge.txt",
		"TextContent_French.txt",
		"TextContent_German.txt",
		"TextContent_Indonesian.txt",
		"TextContent_Italian.txt",
		"TextContent_Japanese.txt",
		"TextContent_Korean.txt",
		"TextContent_Portuguese.txt",
		"TextContent_Russian.txt",
		"TextContent_Spanish.txt",
		"TextContent_Thai.txt",
		"TextContent.txt",
		"TextFaq_French.txt",
		"TextFaq_German.txt",
		"TextFaq_Indonesian.txt",
		"TextFaq_Italian.txt",
		"TextFaq_Japanese.txt",
		"TextFaq_Korean.txt",
		"TextFaq_Portuguese.txt",
		"TextFaq_Russian.txt",
		"TextFaq_Spanish.txt",
		"TextFaq_Thai.txt",
		"TextFaq.txt",
		"TextFlower_French.txt",
		"TextFlower_German.txt",
		"TextFlower_Indonesian.txt",
		"TextFlower_Italian.txt",
		"TextFlower_Japanese.txt",
		"TextFlower_Korean.txt",
		"TextFlower_Portuguese.txt",
		"TextFlower_Russian.txt",
		"TextFlower_Spanish.txt",
		"TextFlower_Thai.txt",
		"TextFlower.txt",
		"TextPlot.txt",
		"TextScene_French.txt",
		"TextScene_German.txt",
		"TextScene_Indonesian.txt",
		"TextScene_Italian.txt",
		"TextScene_Japanese.txt",
		"TextScene_Korean.txt",
		"TextScene_Portuguese.txt",
		"TextScene_Russian.txt",
		"TextScene_Spanish.txt",
		"TextScene_Thai.txt",
		"TextScene.txt",
		"TextServer.txt",
		"TypeIcon.txt",
		"Weekly.txt"};
	/// <summary>
	/// Start of a test in DateTime ticks of 100 ns; printTime divides elapsed ticks by 10000 to get
	/// milliseconds.
	/// </summary>
	private long time = 0;
	/// <summary>
	/// Time.time at test start, giving a second elapsed figure in seconds.
	/// </summary>
	private float mytime;
	private List<string> allFiles = new List<string>();
	private ProjectManifest LocalProJson;
	void Start()
	{
		string s = PlayerPrefs.GetString("DebugInfo");
		if (string.IsNullOrEmpty(s))
		{
			myServer = 0;
			// Outside debug mode myServer stays 0 and network.serverInfo is left unchanged; in
			// debug mode the first toggle that is on is applied.
			if (network.isDebug)
			{
				for (int i = 0; i < servers.Length; i++)
				{
					if (servers[i].isOn)
					{
						setServer(i);
						myServer = i;
						break;
					}
				}
			}

			// The toggle takes network's flag, and the next line writes it back so both hold the
			// same value.
			encry.isOn = network.debugEncode;
			network.debugEncode = encry.isOn;
			debugPanel.SetActive(false);
			// First-run default, e.g. server 1 with encoding on stores "1:1"; later runs find the
			// key non-empty and go to setInfo.
			PlayerPrefs.SetString("DebugInfo", myServer + ":" + (encry.isOn ? 1 : 0));
		}
		else
		{
			setInfo();
		}

		// Keeps TestVersion alive across scene loads.
		DontDestroyOnLoad(TestVersion);
	}

	void setInfo()
	{
		string s = PlayerPrefs.GetString("DebugInfo");
		if (!string.IsNullOrEmpty(s))
		{
			// str[0] is the toggle index and str[1] is "1" when encoding is on.
			string[] str = s.Split(':');
			myServer = int.Parse(str[0]);
			// Turns exactly the stored toggle on and the rest off, so setServer's isOn check
			// passes for that index.
			for (int i = 0; i < servers.Length; i++)
			{
				if (myServer == i)
				{
					servers[i].isOn = true;
				}
				else
				{
					servers[i].isOn = false;
				}
			}
			setServer(myServer);
			network.debugEncode = str[1].Equals("1") ? true : false;
			encry.isOn = str[1].Equals("1") ? true : false;
			input.text = PlayerPrefs.GetString("ShopMall", "0");
		}
	}
	void Update()
	{
	}
	/// <summary>
	/// A call for a toggle that is off changes nothing; otherwise the index picks a host for cases
	/// 0 to 4, which goes to network.serverInfo.
	/// </summary>
	public void setServer(int  id)
	{
		if (servers[id].isOn)
		{

				string ip = string.Empty;
				switch (id)
				{
					case 0:
                    ip = "game01.server.example";
                    break;
					case 1:
                    ip = "mall-test01.server.example";
                    break;
                    case 2:
                    ip = "mall-test02.server.example";
                    break;
                    case 3:
                    ip = "mall-test03.server.example";
                    break;
                    case 4:
                    ip = "mall-test04.server.example";
                    break;
				}
				myServer = id;
				network.serverInfo = ip;
            // Saving at once keeps the choice across a restart.
            PlayerPrefs.SetString("DebugInfo", myServer + ":" + (encry.isOn ? 1 : 0));
            PlayerPrefs.Save();
            print("服务器:" + ip);

        }
	}
	/// <summary>
	/// Copies the encoding toggle into network and saves it with the current server.
	/// </summary>
	public void encryChange()
	{
		network.debugEncode = encry.isOn;
		PlayerPrefs.SetString("DebugInfo", myServer + ":" + (encry.isOn ? 1 : 0));
		PlayerPrefs.Save();
		print("加密：" + encry.isOn);
	}

	public void showPanel()
	{
		// Flips visibility and reloads stored settings only when the panel opens, so the controls
		// show saved values.
		debugPanel.SetActive(!debugPanel.activeSelf);
		if (debugPanel.activeSelf)
		{
			setInfo();
		}
	}
	public void submitID()
	{
		// Blank or whitespace-only input logs in as "0"; other input is trimmed before it is
		// passed to login.idLogin.
		string id = string.IsNullOrEmpty(input.text.Trim())?"0":input.text.Trim();
		PlayerPrefs.SetString("DebugInfo", myServer + ":" + (encry.isOn ? 1 : 0));
		PlayerPrefs.Save();
		login.idLogin(id);
	}
	public void continueNut()
	{
		login.DebugClose();
	}
	public void openDebug()
	{
		debugPanel.SetActive(true);
		setInfo();
	}

	public void UnzipTest()
	{
		StartCoroutine(UnzipFiles());
	}

	/// <summary>
	/// Reads each archive, gunzips it and writes the bytes under its index, e.g. Files[2] becomes
	/// file "2" in persistentDataPath. The loop does not yield, so every archive is handled before
	/// the single yield and the log.
	/// </summary>
	private IEnumerator UnzipFiles()
	{
		time = DateTime.Now.Ticks;
		mytime = Time.time;
		bool useUnzip = true;
		for (int i = 0; i < Files.Length; i++)
		{
			string filePath = Files[i];
			WWW readGzip = GlobalTools.GetLocalAsset(Files[i], true);
			while (!readGzip.isDone) { }

			byte[] content = DecompressByteToString(readGzip.bytes);
			if (content != null)
			{
				// Any earlier output under the same index is removed before writing.
				if (File.Exists(Application.persistentDataPath + "/" + i))
                {
					File.Delete(Application.persistentDataPath + "/" + i);
                }
				File.WriteAllBytes(Application.persistentDataPath + "/" + i, content);
			}
			else
			{
				// A null result from decompression marks the whole run as failed in the final log.
				useUnzip = false;
				File.Delete(filePath);
				p("delete:" + filePath);
			}
		}
		yield return null;
		p("complete:" + useUnzip + "(" + Files.Length + ")");
		printTime();
	}

	/// <summary>
	/// Copies 1 KB reads from the gzip stream into memory until Read returns 0, then returns all
	/// bytes; any exception, e.g. input not in gzip format, is logged and gives null.
	/// </summary>
	private byte[] DecompressByteToString(byte[] buffer)
	{
		try
		{
			using (MemoryStream uncompressedStream = new MemoryStream())
			{

				using (GZipStream decompressionStream = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress, true))
				{
					int numRead;
					byte[] byteData = new byte[1024];
					while ((numRead = decompressionStream.Read(byteData, 0, byteData.Length)) != 0)
					{
						uncompressedStream.Write(byteData, 0, numRead);
					}
				}
				byte[] data = uncompressedStream.ToArray();
				return data;
			}
		}
		catch (Exception e)
		{
			p("error:" + e.ToString());
		}
		return null;
	}
	/// <summary>
	/// Prefixes test logs with a fixed marker so they stand out in the console.
	/// </summary>
	private void p(string str)
	{
		print(">>>>>>>>>>>>>" + str);
	}

	public void MD5CheckTest()
	{
		time = DateTime.Now.Ticks;
		mytime = Time.time;
		StartCoroutine(LoadingLocalVerFile());
	}
	/// <summary>
	/// Argument 5 labels the timing as MD5, any other value including the default 0 as unzip; e.g.
	/// 25,000,000 elapsed ticks print as 2500 ms.
	/// </summary>
	private void printTime(int i = 0)
	{
		if(i == 5)
		{
			p("MD5 time:" + (DateTime.Now.Ticks - time) / 10000 + ">>" + (Time.time - mytime));
		}
		else
		{
			p("Unzip time:" + (DateTime.Now.Ticks - time) / 10000 + ">>" + (Time.time - mytime));
		}
	}

	/// <summary>
	/// Stops with a log if the manifest fails to load; otherwise indexes its assets by FileName,
	/// where a later duplicate replaces an earlier one, then hashes each listed file and counts
	/// totals and mismatches.
	/// </summary>
	IEnumerator LoadingLocalVerFile()
	{
		WWW www = GlobalTools.GetLocalAsset("Project.manifest", true);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			p("load manifest error");
		}
		else
		{
			LocalProJson = JsonUtility.FromJson<ProjectManifest>(www.text);
			www.Dispose();
			int num = 0;
			int diffNum = 0;
			Dictionary<string, ManifestAsset> assetDic = new Dictionary<string, ManifestAsset>();
			for (int i = 0; i < LocalProJson.Assets.Length; i++)
			{
				assetDic[LocalProJson.Assets[i].FileName] = LocalProJson.Assets[i];
			}
			for (int i = 0; i < md5File.Length; i++)
			{
				WWW www2 = GlobalTools.GetLocalAsset("Meta/" + md5File[i], true);
				while (!www2.isDone)
				{

				}
				using (MD5 md5 = MD5.Create())
				{
					byte[] temp2 = md5.ComputeHash(www2.bytes);
					StringBuilder sb = new StringBuilder();
					for (int j = 0; j < temp2.Length; j++)
					{
						// Two lowercase hex digits per byte turn the 16-byte hash into 32
						// characters; Equals is case-sensitive, so manifest hashes match only in
						// lowercase.
						sb.Append(temp2[j].ToString("x2"));
					}
					string key = "Meta/" + md5File[i];
					ManifestAsset temp;
					// TryGetValue leaves temp at its default when the key is absent, so a name not
					// listed in the manifest is counted as a difference without reading its Md5.
					if (!assetDic.TryGetValue(key, out temp) || !temp.Md5.Equals(sb.ToString()))
					{
						diffNum++;
					}
					// Counts every file hashed, whether it matched or not.
					num++;
				}
			}
			p("complete:" + num + "  diff:" + diffNum);
			printTime(5);
		}
	}
}
