/*
 * Starts the program with switches and checks its log and status: classic mode turns point mode
 * off, port 80 is passed over for 8791, and neither receiver nor Bluetooth runs.
 */
namespace PhoneControl.Tests;

public sealed class StartTests
{
    [Fact]
    public void SwitchesTurnPointModeOffAndTakeTheFirstUsablePort()
    {
        using var app = new App("--service-port=80 --service-port=8791 --service-port=8792 --classic --no-uxplay --no-bluetooth", 8791, wait: false);
        App.WaitFor(() => app.Status() != null, 30);
        Assert.Contains("point mode off", app.Log());
        Assert.Contains(", service port 8791) ---", app.Log());
        Assert.DoesNotContain("[uxplay]", app.Log());
        Assert.False(app.Status()!.Value.GetProperty("bluetooth").GetProperty("running").GetBoolean());
    }
}
