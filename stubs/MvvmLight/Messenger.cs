// Stand-in for MvvmLight (GalaSoft.MvvmLight.Messaging): Messenger that delivers by message type and token.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private readonly List<(Type type, object token, object recipient, Delegate action)> registrations = new List<(Type, object, object, Delegate)>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (registrations)
            {
                // Holds recipients and actions strongly, unlike MvvmLight's Messenger, which keeps
                // them as weak references.
                registrations.Add((typeof(TMessage), token, recipient, action));
            }
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Delegate> targets;
            lock (registrations)
            {
                targets = registrations.Where(r => r.type == typeof(TMessage) && Equals(r.token, token)).Select(r => r.action).ToList();
            }
            foreach (Action<TMessage> action in targets)
            {
                action(message);
            }
        }
    }
}
