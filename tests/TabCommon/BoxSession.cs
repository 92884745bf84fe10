using System.Collections.Concurrent;
using BoxStub;
using TabCommon;
using TabCommon.API;
using TabConnection.API;

namespace Tests.TabCommon;

/// <summary>
/// A box stand-in on a free port and the classes a display client creates to talk to it.
/// Licensed and registered unless asked otherwise: the tests begin behind the licence check.
/// </summary>
internal sealed class BoxSession : IDisposable
{
    public Box Box { get; }
    public string Address { get; }
    public ConnectionQualityProvider Quality { get; } = new();
    public ApiCalls Api { get; }
    public LoginStateMachine Login { get; }
    public ConcurrentQueue<string> Requests { get; } = new();
    public ConcurrentQueue<string> Messages { get; } = new();
    public ConcurrentQueue<bool> LoginStates { get; } = new();

    public BoxSession(int _licences = 1, bool _registered = true)
    {
        Box = new Box(TestPorts.Next(), _announcePort: 0);
        Box.Logged += line => Requests.Enqueue(line);
        Box.Start();
        Box.SetLicences(_licences);
        if (_registered)
            Box.Register(ID.LoginCode);
        Address = "127.0.0.1:" + Box.Port;
        var security = new SecurityProvider();
        Api = new ApiCalls(security, Quality);
        Login = new LoginStateMachine(security, Api);
        Login.StatusMessage += (s, e) => Messages.Enqueue(e.GeneralMessage);
        Login.LoginStateChanged += (s, e) => LoginStates.Enqueue(e.LoggedIn);
    }

    /// <summary>
    /// Logs in and waits until the login state says so.
    /// </summary>
    public void LogIn()
    {
        int before = LoginStates.Count(s => s);
        Login.Login(Address);
        TestEnvironment.WaitFor(() => LoginStates.Count(s => s) > before, 30, () => string.Join("\n", Messages));
    }

    public int RequestCount(string _part) => Requests.Count(r => r.Contains(_part));

    public void Dispose()
    {
        Login.Close();
        Box.Dispose();
    }
}
