/*
 * Drives NetWork.Instance against the World test server. Each test sets an answer, sends a request
 * and waits over frames until its effect shows. Together they check that the body is delivered,
 * that callbacks run only in a later frame, that the answer's time sets Timestamp and SystemTime,
 * and that a negative state sends the game to the Login scene without calling the callback.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class NetWorkTests
{
    [Fact]
    public void Request_reaches_the_server_and_the_callback_gets_the_body()
    {
        using var w = new World();
        w.Answer("info_user", "{\"users\":[{\"userId\":7,\"name\":\"ann\"}]}");
        BackBean got = null;
        NetWork.Instance.NetWortRequest("info_user", "{\"value\":0}", b => got = b);
        // Until steps frames until the condition holds and returns false if it never does, so the
        // assertion fails instead of the test hanging.
        Assert.True(w.Until(() => got != null));
        Assert.Equal("{\"value\":0}", w.Sent("info_user")[0]);
        Assert.Equal("ann", JsonUtility.FromJson<AccountListBack>(got.back).users[0].name);
    }

    [Fact]
    public void An_answer_there_at_once_reaches_the_callback_in_a_later_frame()
    {
        using var w = new World();
        // A file is read at once, as a quick local server can answer before the request's first frame.
        File.WriteAllText(Path.Combine(w.Data, "vote_works"), "{\"state\":0,\"back\":\"{}\"}");
        NetWork.Instance.serverInfo = "file://" + w.Data;
        bool called = false;
        NetWork.Instance.NetWortRequest("vote_works", "{}", b => called = true);
        // The file is already there, yet the callback does not run inside NetWortRequest itself.
        Assert.False(called);
        Engine.Step();
        Assert.True(called);
    }

    [Fact]
    public void SystemTime_follows_the_answer_time()
    {
        using var w = new World();
        File.WriteAllText(Path.Combine(w.Data, "pass_info.time"), "1700000000000");
        bool done = false;
        NetWork.Instance.NetWortRequest("pass_info", "", b => done = true);
        Assert.True(w.Until(() => done));
        // The range allows up to 60000 ms, one minute, past the answered 1700000000000 ms.
        Assert.InRange(NetWork.Instance.Timestamp, 1700000000000, 1700000060000);
        // 1700000000000 ms after the Unix epoch falls on 14 November 2023 in UTC.
        Assert.Equal(new System.DateTime(2023, 11, 14), NetWork.Instance.SystemTime.ToUniversalTime().Date);
    }

    [Fact]
    public void A_kick_goes_back_to_Login_and_not_to_the_callback()
    {
        using var w = new World();
        bool login = false, called = false;
        Engine.RegisterScene("Login", () => login = true);
        // The test server is told to answer mail_list with state -1.
        w.State("mail_list", -1);
        NetWork.Instance.NetWortRequest("mail_list", "{}", b => called = true);
        Assert.True(w.Until(() => login));
        Assert.False(called);
    }
}
