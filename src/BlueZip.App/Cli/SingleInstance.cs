/*
 * One primary process exists per id: the process that creates the named mutex listens on a named
 * pipe. Later launches send it their CommandLine as JSON. MessageReceived is raised on a
 * thread-pool thread, so handlers must marshal any UI work.
 */
using System.IO.Pipes;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BlueZip.App.Cli;

// One primary instance; further launches forward their invocation over a named pipe
// and exit. This lets one process batch a multi-file shell selection into one operation.
public sealed class SingleInstance : IDisposable
{
    private readonly string _pipeName;
    private readonly Mutex _mutex;
    public bool IsFirst { get; }

    public event Action<CommandLine>? MessageReceived;

    public SingleInstance(string id)
    {
        _pipeName = id + ".pipe";
        // initiallyOwned takes effect only when this call creates the mutex; createdNew marks the
        // primary.
        _mutex = new Mutex(initiallyOwned: true, id + ".mutex", out bool createdNew);
        IsFirst = createdNew;
    }

    public void StartServer()
    {
        if (!IsFirst) { return; }
        _ = Task.Run(ListenLoopAsync);
    }

    private async Task ListenLoopAsync()
    {
        while (true)
        {
            try
            {
                // A new server instance is made for each connection. ReadToEndAsync finishes only
                // when the client closes its end, so each connection carries one command.
                using var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync().ConfigureAwait(false);
                using var reader = new StreamReader(server);
                var text = await reader.ReadToEndAsync().ConfigureAwait(false);
                var cmd = JsonSerializer.Deserialize<CommandLine>(text, Json);
                if (cmd is not null) { MessageReceived?.Invoke(cmd); }
            }
            catch
            {
                // keep listening
            }
        }
    }

    public bool SendToPrimary(CommandLine cmd)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
            // This waits at most 2000 ms, and any failure, including a timeout, returns false.
            client.Connect(2000);
            using var writer = new StreamWriter(client);
            writer.Write(JsonSerializer.Serialize(cmd, Json));
            writer.Flush();
            return true;
        }
        catch
        {
            return false;
        }
    }

    public void Dispose()
    {
        // ReleaseMutex throws when this thread does not own the mutex, as in a secondary instance.
        try { _mutex.ReleaseMutex(); } catch { }
        _mutex.Dispose();
    }

    private static readonly JsonSerializerOptions Json = new() { Converters = { new JsonStringEnumConverter() } };
}
