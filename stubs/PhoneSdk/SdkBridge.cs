// Stand-in for the phone SDK's Java bridge behind ZalreVexAndriodMgr (sign-in, billing, local prices, Facebook); answers through UnitySendMessage to "ZalreVexGo".
using System.Collections;
using System.Linq;
using UnityEngine;

namespace PhoneSdk
{
    public class SdkBridge
    {
        // The Java class that ZalreVexAndriodMgr creates, by its simple name.
        public const string JavaClass = "ZalreVexMgr";

        // The local test account that sign-in answers: "<account id>:<token>", kept by the game as its ticket.
        public const string TestAccount = "local-test-1001:local-test-token";

        // The second local account: switching account answers the one not signed in, which sign-in then answers.
        public const string SecondAccount = "local-test-1002:local-test-token-2";

        string m_Account = TestAccount;

        static string s_PaidOrder;

        /// <summary>Registers the stand-ins of the SDK bridge, of the Unity activity and of the photo picker.</summary>
        public static void Install()
        {
            AndroidJavaObject.RegisterStandIn(JavaClass, new SdkBridge());
            AndroidJavaObject.RegisterStandIn(UnityPlayer.JavaClass, new UnityPlayer());
            PhotoPicker.Install();
        }

        /// <summary>For a test's own use only: the next payment answers paid with this order id.</summary>
        public static void PayNextAsPaid(string orderId)
        {
            lock (typeof(SdkBridge)) s_PaidOrder = orderId;
        }

        public void SDKInitialize(string empty) => Send("SDKInitializeState", "0");

        public void StartNutsLogin(string empty) => Send("StartNutsLoginSucceed", m_Account);

        public void SwitchAccount(string empty) => Send("SwitchAccountSucceed", m_Account = m_Account == TestAccount ? SecondAccount : TestAccount);

        public void NutsLogout(string empty) => Send("NutsLogoutSucceed", string.Empty);

        // value is "serverId-referenceId-payType-gameExt". No store here: unpaid unless a test set the switch.
        public void StartNutsPay(string value)
        {
            string order;
            lock (typeof(SdkBridge)) { order = s_PaidOrder; s_PaidOrder = null; }
            string[] parts = value.Split('-');
            if (order == null) Send("StartNutsPayFail", "unpaid");
            else Send("StartNutsPaySucceed", parts[0] + "-" + (parts.Length > 1 ? parts[1] : "") + "-" + order);
        }

        // prizeId is "id-id-...". The store's prices are the setting GAME_STORE_PRICES, "id=price;id=price": the answer is
        // "price:id-price:id" for the ids it holds; unset, or holding none of them, the query fails.
        public void QuerySkuLocalPrice(string prizeId)
        {
            var prices = (System.Environment.GetEnvironmentVariable("GAME_STORE_PRICES") ?? "").Split(';')
                .Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
            string held = string.Join("-", prizeId.Split('-').Where(prices.ContainsKey).Select(id => prices[id] + ":" + id));
            if (held.Length == 0) Send("QuerySkuLocalPriceFail", prizeId);
            else Send("QuerySkuLocalPriceSucceed", held);
        }

        // Sharing and linking Facebook succeed (the game reads no detail of the answer); inviting fails.
        public void FacebookShare(string empty) => Send("FacebookShareSucceed", "shared");

        public void FacebookInvite(string empty) => Send("FacebookInviteFail", "no facebook");

        public void Facebookbind(string empty) => Send("FacebookbindSucceed", "local-fb-1001");

        // UnitySendMessage: delivered on a later frame to the object the game named "ZalreVexGo".
        static void Send(string method, string arg)
        {
            GameObject go = GameObject.Find("ZalreVexGo");
            Debug.Log("[PhoneSdk] " + method + "(" + arg + ")");
            if (go == null) return;
            go.GetComponent<MonoBehaviour>().StartCoroutine(Deliver(go, method, arg));
        }

        static IEnumerator Deliver(GameObject go, string method, string arg)
        {
            yield return null;
            if (go != null) go.SendMessage(method, arg);
        }
    }
}
