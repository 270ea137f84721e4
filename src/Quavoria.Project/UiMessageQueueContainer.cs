/*
 * Collects UI messages in thread-synchronised queues for a consumer to drain. Each container's
 * OnUiMessageText matches one of UiMessage's delegate signatures, so it can be attached as a
 * message monitor. The timestamped variant wraps each message in a TimeStampedUiMessage with a
 * running id.
 */
using System;
using System.Collections;

namespace Quavoria.Project
{

    public class UiMessageQueueContainer
    {
        const int cMaxQueLines = 10000;
        private Queue m_messageQueue;

        public Queue MessageQueue
        {
            get { return m_messageQueue; }
        }

        public UiMessageQueueContainer()
        {
            m_messageQueue = System.Collections.Queue.Synchronized(new Queue());
        }

        public void OnUiMessageText(string text, Int32 style)
        {
            // Once 10000 messages are waiting, new ones are dropped until the consumer dequeues
            // some.
            if (m_messageQueue.Count >= cMaxQueLines)
            {
                return;
            }
            // MessageType throws for a style outside 0..15.
            m_messageQueue.Enqueue(UiMessage.MessageType(style) + " " + text);
        }
    }
    public class TimeStampedUiMessage
    {
        public int Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public UiMessage.eType Style { get; set; }

        public TimeStampedUiMessage(int id, DateTime timeStamp, string message, UiMessage.eType style)
        {
            Id = id;
            TimeStamp = timeStamp;
            Message = message;
            Style = style;
        }
    }
    public class UiTimeStampMessageQueueContainer
    {
        const int cMaxQueLines = 10000;
        private Queue m_messageQueue;
        private int m_id;

        public Queue MessageQueue
        {
            get { return m_messageQueue; }
        }
        public UiTimeStampMessageQueueContainer()
        {
            m_messageQueue = System.Collections.Queue.Synchronized(new Queue());
            m_id = 0;
        }

        public void OnUiMessageText(string text, string detailedMessage, UiMessage.eType style)
        {
            if (m_messageQueue.Count >= cMaxQueLines)
            {
                return;
            }
            // The id increases only for messages that are queued. A detail is appended on a new
            // line in angle brackets: for example, text "Saved" with detail "ok" becomes "Saved",
            // a newline, then " <ok>".
            m_messageQueue.Enqueue(new TimeStampedUiMessage(m_id++, DateTime.Now,
                text + (string.IsNullOrWhiteSpace(detailedMessage) ? "" : "\n <" + detailedMessage + ">"), style));
        }
    }
}
