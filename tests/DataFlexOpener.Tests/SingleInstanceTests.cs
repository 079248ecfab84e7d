/*
 * Two single-instance services in one process: the first TryAcquire wins and the second fails. A
 * message sent with SendToRunningInstance then reaches the first service's FileRequested.
 */
using DataFlexOpener.Services;

namespace DataFlexOpener.Tests;

public class SingleInstanceTests
{
    [Fact]
    public void FirstInstanceWinsAndReceivesWhatIsSent()
    {
        using var first = new SingleInstanceService();
        using var second = new SingleInstanceService();
        string? received = null;
        using var arrived = new ManualResetEventSlim();
        first.FileRequested += message => { received = message; arrived.Set(); };

        Assert.True(first.TryAcquire());
        // The second fails while the first still holds the instance.
        Assert.False(second.TryAcquire());

        SingleInstanceService.SendToRunningInstance("/ws/Order/AppSrc/Order.vw");
        // The event is awaited for up to 5 seconds.
        Assert.True(arrived.Wait(5000));
        Assert.Equal("/ws/Order/AppSrc/Order.vw", received);
    }
}
