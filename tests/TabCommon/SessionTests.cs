using System.Collections.Concurrent;
using BoxStub;
using TabCommon;
using TabCommon.API;
using TabConnection.API;

namespace Tests.TabCommon;

public class SessionTests
{
    [Fact]
    public async Task LoginSyncsEverythingFromTheBox()
    {
        Assert.StartsWith(TestEnvironment.Home, Files.DataFolder);
        using var box = new Box(TestPorts.Next(), _announcePort: 0);
        box.Start();
        box.SetLicences(1);
        box.Register(ID.LoginCode);
        var security = new SecurityProvider();
        var api = new ApiCalls(security, new ConnectionQualityProvider());
        var login = new LoginStateMachine(security, api);
        var loggedIn = new TaskCompletionSource<bool>();
        var messages = new ConcurrentQueue<string>();
        login.StatusMessage += (s, e) => messages.Enqueue(e.GeneralMessage);
        login.LoginStateChanged += (s, e) => loggedIn.TrySetResult(e.LoggedIn);

        login.Login("127.0.0.1:" + box.Port);

        Assert.Same(loggedIn.Task, await Task.WhenAny(loggedIn.Task, Task.Delay(30000)));
        Assert.True(loggedIn.Task.Result, string.Join("\n", messages));
    }
}
