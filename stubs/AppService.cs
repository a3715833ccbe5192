/*
 * Stand-in, off Windows, for the Windows app-service channel between the UWP app and its
 * full-trust helper, and for the package identity. Only the members regKeysBridge calls. The
 * channel is this process's standard streams: one message a line, its entries key=value joined
 * by ';'. A line read from standard input raises RequestReceived, a reply is written to standard
 * output, and the end of standard input raises ServiceClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// String-to-object entries kept in the order they were added.
    /// </summary>
    public class ValueSet : List<KeyValuePair<string, object>>
    {
        public void Add(string key, object value) { Add(new KeyValuePair<string, object>(key, value)); }
    }
}

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        event Action Completed;
    }

    /// <summary>
    /// An operation that runs as a task: a Completed handler runs once the task has finished, at
    /// once if it already has.
    /// </summary>
    class TaskOperation<TResult> : IAsyncOperation<TResult>
    {
        readonly Task task;
        public TaskOperation(Task task) { this.task = task; }
        public event Action Completed { add { task.ContinueWith(done => value()); } remove { } }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
    }

    public class PackageId
    {
        public string FamilyName { get { return "HDDFreeFallProtection_stand-in"; } }
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus { Success, AppNotInstalled, AppUnavailable, AppServiceUnavailable, Unknown }

    public enum AppServiceResponseStatus { Success }

    public class AppServiceClosedEventArgs { }

    public class AppServiceRequestReceivedEventArgs
    {
        public AppServiceRequest Request { get; internal set; }
    }

    public class AppServiceRequest
    {
        public ValueSet Message { get; internal set; }

        /// <summary>
        /// Writes and flushes the reply line on a thread of its own, so, as on Windows, the send may
        /// still be under way when this returns. That thread keeps the process alive until the
        /// reply is out, even if the service closes meanwhile.
        /// </summary>
        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            var send = new Task(() =>
            {
                Console.Out.WriteLine(string.Join(";", message.Select(entry => entry.Key + "=" + entry.Value)));
                Console.Out.Flush();
            });
            new Thread(send.RunSynchronously).Start();
            return new TaskOperation<AppServiceResponseStatus>(send);
        }
    }

    public class AppServiceConnection
    {
        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }
        public event Action<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event Action<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        /// <summary>
        /// Starts reading standard input on a background thread, which doesn't keep the process alive.
        /// </summary>
        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            new Thread(ReadRequests) { IsBackground = true }.Start();
            return Task.FromResult(AppServiceConnectionStatus.Success);
        }

        private void ReadRequests()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var message = new ValueSet();
                foreach (string entry in line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] pair = entry.Split(new[] { '=' }, 2);
                    message.Add(pair[0], pair.Length > 1 ? pair[1] : "");
                }
                // A blank line carries no message.
                if (message.Count > 0)
                    RequestReceived?.Invoke(this, new AppServiceRequestReceivedEventArgs { Request = new AppServiceRequest { Message = message } });
            }
            ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs());
        }
    }
}
