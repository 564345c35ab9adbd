// Stand-in for the message broker: each message sent to a queue is written as a JSON file into a
// folder named after the queue, under the folder set by MessageBroker:Folder.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker : IDisposable
    {
        string Name { get; set; }

        bool Send(string queue, object payload);
    }

    public sealed class FolderMessageBroker : IMessageBroker
    {
        private static int counter;
        private readonly string root;

        public FolderMessageBroker(string root) => this.root = root ?? throw new ArgumentNullException(nameof(root));

        public string Name { get; set; }

        public bool Send(string queue, object payload)
        {
            try
            {
                var folder = Directory.CreateDirectory(Path.Combine(root, queue)).FullName;
                var file = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Interlocked.Increment(ref counter):D6}-{Name}.json";
                File.WriteAllText(Path.Combine(folder, file), JsonConvert.SerializeObject(payload, Formatting.Indented));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
