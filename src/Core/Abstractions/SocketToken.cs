using System.Net.Sockets;
using Snitch.Core.Abstractions.Server;
using Timer = System.Timers.Timer;

namespace Snitch.Core.Abstractions;

public class SocketToken
{
    public Timer Timer;
    public ISocketControl Control { get; set; }
    public SocketAsyncEventArgs e { get; set; }
    public Socket Socket { get; set; }

    public void InitializeTimeOutTimer()
    {
        Timer = new Timer();
        // One-shot 60 s timeout (60000 ms). AutoReset is false, so it fires once unless ResetTimer
        // restarts it.
        Timer.Interval = 60000;
        Timer.AutoReset = false;
        Timer.Enabled = true;
        Timer.Elapsed += TimeOut;
        Timer.Start();
    }

    private async void TimeOut(object? sender, EventArgs e)
    {
        // Control and e must be set before the timer fires.
        Control.CloseClientSocketWithCheck(this.e);
    }

    public void ResetTimer()
    {
        // Stop then Start restarts the full 60 s countdown.
        Timer.Stop();
        Timer.Start();
    }
}
