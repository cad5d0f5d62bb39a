/*
 * Starts two SingleInstance objects under one id and checks that the second is not first and that
 * it can hand a CommandLine to the first's running server. Without any server, sending returns
 * false.
 */
using BlueZip.App.Cli;
using Xunit;

namespace BlueZip.Tests;

public class SingleInstanceTests
{
    /// <summary>
    /// A fresh id per test keeps parallel or repeated runs from reaching one another's server.
    /// </summary>
    private static string NewId() => "BlueZip.Tests." + Guid.NewGuid().ToString("N");

    [Fact]
    public async Task A_second_instance_forwards_its_command_to_the_first()
    {
        var id = NewId();
        using var first = new SingleInstance(id);
        var received = new TaskCompletionSource<CommandLine>();
        first.MessageReceived += c => received.TrySetResult(c);
        // The server has to be running before the second instance sends.
        first.StartServer();
        using var second = new SingleInstance(id);

        Assert.True(first.IsFirst);
        Assert.False(second.IsFirst);
        Assert.True(second.SendToPrimary(new CommandLine(Verb.ExtractHereSmart, ["/a/x.zip", "/a/y.7z"])));
        // The 10-second limit makes a lost message fail the test instead of hanging it.
        var got = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(Verb.ExtractHereSmart, got.Verb);
        Assert.Equal(["/a/x.zip", "/a/y.7z"], got.Paths);
    }

    [Fact]
    public void With_no_primary_sending_returns_false()
    {
        using var lone = new SingleInstance(NewId());
        Assert.False(lone.SendToPrimary(new CommandLine(Verb.Open, [])));
    }
}
