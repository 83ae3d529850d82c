// Stand-in for the outside "PubSub" library (its Hub class), which no package registry serves.
// Only the members the program calls: Hub.Default, Subscribe<T>(subscriber, handler),
// Publish<T>(data) and Unsubscribe(subscriber). Handlers run synchronously on the publishing thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubSub
{
    public class Hub
    {
        private class Handler
        {
            public object Subscriber;
            public Type MessageType;
            public Action<object> Action;
        }

        private readonly List<Handler> _handlers = new List<Handler>();
        private readonly object _locker = new object();

        public static Hub Default { get; } = new Hub();

        /// <summary>
        /// Calls <paramref name="handler"/> for each published message that is a <typeparamref name="T"/>.
        /// </summary>
        public void Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (_locker)
            {
                _handlers.Add(new Handler
                {
                    Subscriber = subscriber,
                    MessageType = typeof(T),
                    Action = data => handler((T)data)
                });
            }
        }

        /// <summary>
        /// Passes <paramref name="data"/> to every handler subscribed to its type or a base type of it.
        /// </summary>
        public void Publish<T>(T data)
        {
            Type type = data?.GetType() ?? typeof(T);
            List<Handler> handlers;
            lock (_locker)
                handlers = _handlers.Where(h => h.MessageType.IsAssignableFrom(type)).ToList();

            foreach (var handler in handlers)
                handler.Action(data);
        }

        /// <summary>
        /// Removes every handler that <paramref name="subscriber"/> registered.
        /// </summary>
        public void Unsubscribe(object subscriber)
        {
            lock (_locker)
                _handlers.RemoveAll(h => ReferenceEquals(h.Subscriber, subscriber));
        }
    }
}
