/*
 * Keeps one process-wide watcher that decides whether this process is the primary instance for an
 * id and relays messages between instances. Watch creates and starts the watcher once, and Close
 * tears it down and clears it so Watch can run again. Subclasses raise MessageReceived and
 * ReadError through the protected helpers.
 */
using System;
using System.Runtime.Versioning;

namespace DORTELOR.NET.Utils;

public abstract class SingleInstanceWatcher
{
    protected static readonly object SyncRoot = new object();

    private static volatile SingleInstanceWatcher _instance;

    public class MessageReceivedEventArgs : EventArgs
    {

        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }

    }

    public abstract bool IsPrimaryInstance { get; }

    public abstract string InstanceId { get; }

    public static bool Watch(string id)
    {
        // Watching again with the same id only returns the existing result; a different id is
        // refused until Close.
        if (_instance != null && _instance.InstanceId != id)
        {
            throw new InvalidOperationException("Application instance is already being watched ");
        }

        if (_instance == null)
        {
            lock (SyncRoot)
            {
                // Checked again under the lock so two concurrent first calls create only one
                // watcher.
                if (_instance == null)
                {
                    _instance = new NamedPipeMutexInstanceWatcher(id);
                    _instance.StartCore();
                }
            }
        }

        return _instance.IsPrimaryInstance;
    }

    public static SingleInstanceWatcher Instance => _instance;

    public abstract void SendMessage(string message);

    public event EventHandler<MessageReceivedEventArgs> MessageReceived;

    public event EventHandler<Exception> ReadError;

    protected abstract void StartCore();

    public void Close()
    {
        CloseCore();
        lock (SyncRoot)
        {
            _instance = null;
        }
    }

    protected abstract void CloseCore();

    protected void OnMessageReceived(object sender, MessageReceivedEventArgs args)
    {
        MessageReceived?.Invoke(sender, args);
    }

    protected void OnReadError(object sender, Exception args)
    {
        ReadError?.Invoke(sender, args);
    }
}
