// Stand-in of the ootii message dispatcher plug-in (com.ootii.Messages): listeners by message type, immediate and delayed sends.
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Messages
{
    /// <summary>Message names the app sends through the dispatcher.</summary>
    public enum MessageType
    {
        OnStartTransNpc,
        OnStopTransNpc,
        NewOpenWeb,
    }

    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; set; }
        object Sender { get; set; }
        object Data { get; set; }
        float Delay { get; set; }
        bool IsHandled { get; set; }
    }

    public class Message : IMessage
    {
        public string Type { get; set; }
        public object Sender { get; set; }
        public object Data { get; set; }
        public float Delay { get; set; }
        public bool IsHandled { get; set; }
    }

    public static class MessageDispatcher
    {
        private static readonly Dictionary<string, MessageHandler> handlers = new Dictionary<string, MessageHandler>();
        private static readonly List<(float at, IMessage message)> delayed = new List<(float, IMessage)>();

        static MessageDispatcher()
        {
            EngineLoop.Frame += OnFrame;
        }

        // The flag says whether the engine adds the listener at once or after the current send; here it is always at once.
        public static void AddListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            handlers.TryGetValue(rMessageType, out MessageHandler h);
            handlers[rMessageType] = h + rHandler;
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (handlers.TryGetValue(rMessageType, out MessageHandler h))
            {
                h -= rHandler;
                if (h == null)
                {
                    handlers.Remove(rMessageType);
                }
                else
                {
                    handlers[rMessageType] = h;
                }
            }
        }

        // Removes every listener of the type.
        public static void RemoveListener(string rMessageType, bool rImmediate)
        {
            handlers.Remove(rMessageType);
        }

        public static void SendMessage(string rType, float rDelay = 0f)
        {
            Send(new Message { Type = rType, Delay = rDelay });
        }

        public static void SendMessageData(string rType, object rData = null, float rDelay = 0f)
        {
            Send(new Message { Type = rType, Data = rData, Delay = rDelay });
        }

        // A delay of 0 sends now; a positive delay sends on the first frame at least that many seconds later; a negative one on the next frame.
        private static void Send(IMessage message)
        {
            if (message.Delay == 0f)
            {
                Deliver(message);
                return;
            }
            delayed.Add((message.Delay > 0f ? Time.time + message.Delay : Time.time, message));
        }

        private static void Deliver(IMessage message)
        {
            if (handlers.TryGetValue(message.Type, out MessageHandler h))
            {
                h(message);
            }
        }

        private static void OnFrame()
        {
            List<IMessage> due = new List<IMessage>();
            for (int i = 0; i < delayed.Count; i++)
            {
                if (delayed[i].at <= Time.time + 1E-04f)
                {
                    due.Add(delayed[i].message);
                    delayed.RemoveAt(i--);
                }
            }
            foreach (IMessage message in due)
            {
                Deliver(message);
            }
        }
    }
}
