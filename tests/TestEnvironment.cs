using System.Runtime.CompilerServices;
using TabCommon;

namespace Tests;

/// <summary>
/// Keeps every test away from the real data folder: LocalApplicationData points into a fresh
/// temporary folder, and the device has a test id.
/// </summary>
internal static class TestEnvironment
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "dtab-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "share"));
        ID.SetIDProvider(new TestIDProvider());
    }

    /// <summary>
    /// Polls until the condition holds; past the seconds it throws with the message.
    /// </summary>
    public static void WaitFor(Func<bool> _condition, int _seconds, Func<string> _message = null)
    {
        var until = DateTime.Now.AddSeconds(_seconds);
        while (!_condition())
        {
            if (DateTime.Now > until)
                throw new TimeoutException(_message?.Invoke() ?? "condition not met");
            Thread.Sleep(50);
        }
    }

    private class TestIDProvider : IIDProvider
    {
        public string GetID() => "test-device-1";

        public string GetName() => "test";
    }
}
