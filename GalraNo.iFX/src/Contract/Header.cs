using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Reads and writes a custom message header of type T (SessionHeader, LoggingHeader, ...). The header is
    /// named after the type, in the type's data contract namespace. Outside a service call the value copied
    /// back from the last reply is kept per thread.
    /// </summary>
    public static class Header<T> where T : class
    {
        [ThreadStatic] private static T current;

        private static readonly string name = typeof(T).Name;

        private static readonly string ns = HeaderNamespace();

        private static string HeaderNamespace()
        {
            var contract = (DataContractAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(DataContractAttribute));
            return contract != null && contract.Namespace != null ? contract.Namespace : Constant.DefaultNamespace;
        }

        /// <summary>The header on the message the current service call received, or null.</summary>
        public static T GetIncoming()
        {
            return OperationContext.Current == null ? null : Find(OperationContext.Current.IncomingMessageHeaders);
        }

        /// <summary>True when the current service call received the header.</summary>
        public static bool IsIncomingHeaderAlive()
        {
            return GetIncoming() != null;
        }

        /// <summary>The header of the current call: the incoming one, else the one copied back from the last reply on this thread.</summary>
        public static T Get()
        {
            return GetIncoming() ?? current;
        }

        /// <summary>Replaces the header on the current call's incoming message, so later reads see the new value.</summary>
        public static void ReplaceIncoming(T value)
        {
            if (OperationContext.Current != null)
            {
                Add(value, OperationContext.Current.IncomingMessageHeaders);
            }
        }

        /// <summary>Puts the value on the current call's outgoing (reply) message.</summary>
        public static void Add(T value)
        {
            if (OperationContext.Current != null)
            {
                Add(value, OperationContext.Current.OutgoingMessageHeaders);
            }
        }

        /// <summary>Puts the value on the given headers, replacing a header of the same type; null adds nothing.</summary>
        public static void Add(T value, MessageHeaders headers)
        {
            if (value == null || headers == null)
            {
                return;
            }
            Remove(headers);
            headers.Add(MessageHeader.CreateHeader(name, ns, value));
        }

        /// <summary>
        /// CurrentToHeader puts the current call's header on the given message; HeaderToCurrent takes it from the
        /// message (a reply) into the current call, or into this thread outside a call.
        /// </summary>
        public static void CopyMessageHeader(MessageHeaders headers, HeaderCopyDirection direction)
        {
            if (direction == HeaderCopyDirection.CurrentToHeader)
            {
                Add(Get(), headers);
                return;
            }
            var value = Find(headers);
            if (value == null)
            {
                return;
            }
            if (OperationContext.Current != null)
            {
                ReplaceIncoming(value);
            }
            else
            {
                current = value;
            }
        }

        private static T Find(MessageHeaders headers)
        {
            if (headers == null)
            {
                return null;
            }
            int index = headers.FindHeader(name, ns);
            return index < 0 ? null : headers.GetHeader<T>(index);
        }

        private static void Remove(MessageHeaders headers)
        {
            int index;
            while ((index = headers.FindHeader(name, ns)) >= 0)
            {
                headers.RemoveAt(index);
            }
        }
    }
}
