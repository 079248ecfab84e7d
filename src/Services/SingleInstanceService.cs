/*
 * Keeps a single running instance. The process that creates the named mutex owns it and starts a
 * background loop that accepts one pipe client at a time, reads one line, and raises FileRequested
 * with it. A later process finds the mutex already exists, drops its handle, and passes its line
 * on through SendToRunningInstance instead. Dispose cancels the loop and releases the mutex.
 */
using System.IO;
using System.IO.Pipes;

namespace DataFlexOpener.Services;

/// <summary>
/// Uses a named Mutex to detect if another instance is already running, and a
/// named pipe through which later instances forward their requests to it.
/// </summary>
public class SingleInstanceService : IDisposable
{
    private const string MutexName = "DataFlexOpener_SingleInstance";
    private const string PipeName  = "DataFlexOpener_IPC";

    private Mutex? _mutex;
    private CancellationTokenSource? _cts;

    public event Action<string>? FileRequested;

    public bool TryAcquire()
    {
        // createdNew is true only for the process that created the mutex; that process also holds
        // ownership from this call.
        _mutex = new Mutex(initiallyOwned: true, name: MutexName, out var createdNew);
        if (createdNew)
        {
            StartListening();
            return true;
        }
        _mutex.Dispose();
        _mutex = null;
        return false;
    }

    public static void SendToRunningInstance(string message)
    {
        using var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
        // Throws TimeoutException if no server accepts within 3000 ms.
        pipe.Connect(timeout: 3000);
        using var writer = new StreamWriter(pipe);
        writer.WriteLine(message);
        writer.Flush();
    }

    private void StartListening()
    {
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                // A fresh server is built on each pass because each connected instance is disposed
                // after one message.
                var server = new NamedPipeServerStream(PipeName, PipeDirection.In,
                    maxNumberOfServerInstances: 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await server.WaitForConnectionAsync(token);
                    using (server)
                    using (var reader = new StreamReader(server))
                    {
                        var message = await reader.ReadLineAsync(token);
                        if (!string.IsNullOrEmpty(message))
                            FileRequested?.Invoke(message);
                    }
                }
                catch (OperationCanceledException) { server.Dispose(); break; }
                catch { server.Dispose(); }
            }
        }, token);
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();
    }
}
