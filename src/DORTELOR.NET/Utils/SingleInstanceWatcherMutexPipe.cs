/*
 * Decides primacy with a named mutex and carries messages over a named pipe with the same id. The
 * process that creates the mutex owns the pipe server and, once started, reads one URL-encoded
 * line per client connection on a background task. Other processes send messages by connecting as
 * pipe clients.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace DORTELOR.NET.Utils;

internal class NamedPipeMutexInstanceWatcher : SingleInstanceWatcher
{
    private readonly NamedPipeServerStream _server;
    private readonly Mutex _mutex;
    private CancellationTokenSource _readTaskCts;

    internal NamedPipeMutexInstanceWatcher(string id)
    {
        InstanceId = id;
        // created is true only when this call made the named mutex, which makes this process
        // primary; only it opens the pipe server.
        _mutex = new Mutex(true, id, out var created);

        if (created)
        {
            _server = new NamedPipeServerStream(id, PipeDirection.InOut);
            IsPrimaryInstance = true;
        }
        else
        {
            IsPrimaryInstance = false;
        }
    }

    public override string InstanceId { get; }

    public override bool IsPrimaryInstance { get; }

    public override void SendMessage(string message)
    {
        if (IsPrimaryInstance)
        {
            throw new InvalidOperationException("Cannot send message to self");
        }
        
        using var client = new NamedPipeClientStream(InstanceId);
            
        client.Connect();
        using var writer = new StreamWriter(client, Encoding.UTF8) { AutoFlush = true };
        // URL encoding turns line breaks into escapes so the whole message fits on the single line
        // the reader takes.
        message = HttpUtility.UrlEncode(message);
        writer.WriteLine(message);
    }

    protected override void StartCore()
    {
        _readTaskCts = new CancellationTokenSource();
        Task.Run(ReadMessagesAsync, _readTaskCts.Token);
    }

    protected override void CloseCore()
    {
        // Signal the Task to stop
        _readTaskCts?.Cancel();
        _readTaskCts?.Dispose();
            
        // Close the pipe and mutex
        _server?.Dispose();
        _mutex.Dispose();
    }

    private async Task ReadMessagesAsync()
    {

        // A missing token source counts as cancelled, so the loop never starts without one.
        if (_readTaskCts?.IsCancellationRequested ?? true)
        {
            return;
        }

        if (_server == null)
        {
            throw new InvalidOperationException("This instance is not the primary instance.");
        }

        try
        {


            while (true)
            {

                if (_readTaskCts.IsCancellationRequested)
                {
                    return;
                }

                if (!_server.IsConnected)
                {
                    // Wait for a client to connect
                    _server.WaitForConnection();
                }

                var message = await new StreamReader(_server, Encoding.UTF8).ReadLineAsync();
                if (message != null)
                {
                    message = HttpUtility.UrlDecode(message);
                    OnMessageReceived(this, new MessageReceivedEventArgs(message));
                }

                // Only the first line of each connection is read; disconnecting lets the next pass
                // wait for a new client.
                _server.Disconnect();
            }

        }
        catch (Exception ex)
        {
            // Any failure in the loop is reported through ReadError and ends reading.
            OnReadError(this, ex);
        }
    }
}
