/*
 * Collects UI messages as InfoItem entries in a synchronized queue for other code to drain. Once
 * 10000 items are waiting, new messages are discarded instead of older ones being dropped; queued
 * items keep Id 0.
 */
using Quavoria.Project;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quavoria.UP.Client.App.Models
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
            // Queue.Synchronized puts each individual queue operation under a lock.
            m_messageQueue = Queue.Synchronized(new Queue());
        }

        public void OnUiMessageText(string message, string detailedErrorMessage, UiMessage.eType type)
        {
            if (m_messageQueue.Count >= cMaxQueLines)
            {
                return;
            }
            var infoItem = new InfoItem()
            {
                Date = DateTime.Now,
                Message = message,
                ErrorMessage = detailedErrorMessage,
                Type = type.ToString(),
                MessageType = type
            };
          
            m_messageQueue.Enqueue(infoItem);
        }
    }
}
