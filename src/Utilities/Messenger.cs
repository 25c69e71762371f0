/*
 * Routes named messages from senders to the callbacks registered under the same name, through one
 * shared instance. Register stores each callback as a delegate in a list per name. Send picks the
 * callbacks matching the parameter type and calls them on the sender's thread, outside the lock.
 * The string overloads register and send with a string parameter.
 */
namespace LormeRia.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Singleton message hub: Send calls every callback registered under the message name.
    /// </summary>
    public sealed class Messenger
    {
        private static readonly Messenger instance = new Messenger();

        /// <summary>
        /// Maps each message name to its callbacks in order of registration.
        /// </summary>
        private readonly Dictionary<string, List<Delegate>> _callbacks = new Dictionary<string, List<Delegate>>();

        private Messenger()
        {
        }

        public static Messenger Instance
        {
            get { return instance; }
        }

        public void Register(string message, Action<string> callback)
        {
            this.Register<string>(message, callback);
        }

        public void Register<T>(string message, Action<T> callback)
        {
            lock (this._callbacks)
            {
                if (!this._callbacks.ContainsKey(message))
                {
                    this._callbacks[message] = new List<Delegate>();
                }
                // Duplicates are not checked, so a callback registered twice runs twice per Send.
                this._callbacks[message].Add(callback);
            }
        }

        public void Send(string message, string parameter)
        {
            this.Send<string>(message, parameter);
        }

        public void Send<T>(string message, T parameter)
        {
            List<Action<T>> callbacks;
            lock (this._callbacks)
            {
                if (!this._callbacks.ContainsKey(message))
                {
                    // Sending a name that has no callbacks does nothing.
                    return;
                }
                // A copy, so a callback may register further callbacks while this loop runs.
                callbacks = this._callbacks[message].OfType<Action<T>>().ToList();
            }

            // Callbacks run in registration order. An exception from one callback stops the rest
            // and reaches the sender.
            foreach (Action<T> callback in callbacks)
            {
                callback(parameter);
            }
        }
    }
}
