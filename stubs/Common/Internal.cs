// Stand-in for the host service's internal library (Common.Internal), which is outside this project: the text
// logger, the thread-safe list that hubs keep their clients in, a hub client known by its connection id, and the
// connection callbacks that a hub hands to its manager.
using System;
using System.Collections.Generic;

namespace Common.Internal
{
    public interface ITextLogger
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }

    /// <summary>
    /// Writes each line to standard output with its time and level.
    /// </summary>
    public class TextLogger : ITextLogger
    {
        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
        }
    }

    public interface IThreadSafeList<T>
    {
        void Add(T item);
        bool Remove(T item);
        int Count { get; }
    }

    /// <summary>
    /// A list guarded by one lock; an item already held (by its Equals) is not added twice.
    /// </summary>
    public abstract class ThreadSafeList<T> : IThreadSafeList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly ITextLogger _logger;

        protected ThreadSafeList(ITextLogger logger)
        {
            _logger = logger;
        }

        protected abstract string Name { get; }

        public void Add(T item)
        {
            int count;
            lock (_items)
            {
                if (!_items.Contains(item))
                    _items.Add(item);
                count = _items.Count;
            }
            _logger.Debug($"{Name}: added {item}, {count} now.");
        }

        public bool Remove(T item)
        {
            bool removed;
            int count;
            lock (_items)
            {
                removed = _items.Remove(item);
                count = _items.Count;
            }
            _logger.Debug($"{Name}: {(removed ? "removed" : "did not hold")} {item}, {count} now.");
            return removed;
        }

        public int Count
        {
            get { lock (_items) return _items.Count; }
        }
    }

    /// <summary>
    /// A hub's client, equal to another exactly when their connection ids are equal.
    /// </summary>
    public class HubClient : IEquatable<HubClient>
    {
        public HubClient(string connectionid)
        {
            ConnectionId = connectionid;
        }

        public string ConnectionId { get; }

        public bool Equals(HubClient other) => other != null && ConnectionId == other.ConnectionId;

        public override bool Equals(object obj) => Equals(obj as HubClient);

        public override int GetHashCode() => ConnectionId?.GetHashCode() ?? 0;

        public override string ToString() => ConnectionId;
    }

    /// <summary>
    /// The connection callbacks that the hub of type <typeparamref name="T"/>'s manager receives.
    /// </summary>
    public interface IHubManager<T>
    {
        void OnConnected(string connectionid);
        void OnDisconnected(bool stopCalled, string connectionid);
        void OnReconnected(string connectionid);
    }
}
