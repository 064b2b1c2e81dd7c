/*
 * Acts as a process-wide message hub. Receivers register once. PublishMessage then uses reflection
 * to find every registered receiver's [MessageReceiver] methods that take one parameter accepting
 * the message, and calls them on the publishing thread. A receiver registered while a message is
 * being delivered receives only later messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CALVIVAN.Application.Messages
{
    /// <summary>
    /// Delivers each published message to every registered receiver's [MessageReceiver] methods whose
    /// single parameter accepts the message, on the publishing thread.
    /// </summary>
    public class MessageManager
    {
        private readonly List<object> _receivers = new List<object>();

        public static MessageManager Instance { get; } = new MessageManager();

        public void Register(object receiver)
        {
            lock (_receivers)
            {
                // Duplicate registrations are ignored, so each matching method runs once per
                // message.
                if (!_receivers.Contains(receiver))
                    _receivers.Add(receiver);
            }
        }

        public void PublishMessage<T>(AppMessages.AppMessage<T> message)
        {
            object[] receivers;
            // The list is copied under the lock and delivered outside it, so handlers never run
            // while the lock is held.
            lock (_receivers)
                receivers = _receivers.ToArray();

            foreach (var receiver in receivers)
            {
                // Methods are looked up again on every publish, and the attribute counts when it
                // is inherited.
                var methods = receiver.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.IsDefined(typeof(MessageReceiverAttribute), true) &&
                                m.GetParameters().Length == 1 &&
                                m.GetParameters()[0].ParameterType.IsInstanceOfType(message));
                foreach (var method in methods)
                {
                    try
                    {
                        method.Invoke(receiver, new object[] { message });
                    }
                    catch (TargetInvocationException e)
                    {
                        // Rethrows the handler's own exception with its original stack trace. This
                        // ends delivery to any remaining methods and receivers.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
    }
}
