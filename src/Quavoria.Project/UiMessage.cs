using System;

namespace Quavoria.Project
{
    public static class UiMessage
    {
        /// <summary>
        /// The numeric values index the MessageType array, so new members need a matching label
        /// there.
        /// </summary>
        public enum eType : int { Hidden = 0, Info, Message, Warning, Alarm, Fatal, Error, Success, Debug, Highlight, Exception, UiReject, Decision, MsgApp, MsgUi, MsgErr }

        /// <summary>
        /// et outside 0..15 throws IndexOutOfRangeException.
        /// </summary>
        public static string MessageType(int et)
        {
            // The labels follow eType order: Hidden, Info, Message, Warning, Alarm, Fatal, Error, Success,
            // Debug, Highlight, Exception, UiReject, Decision, MsgApp, MsgUi, MsgErr.
            return new string[] { "(H)", "(I)", "(M)", "(W)", "(A*)", "(F**)", "(E*)", "(S)", "(D)", "(HL)", "(X**)", "(R)", "(?)", "(MA)", "(MU)", "(ME*)" }[et];
        }
        public delegate void OnUiMessageDelegate(String text, Int32 style);
        public delegate void OnUiMessageDelegateEnum(String text, string detailedMessage, eType messageType);

        private static OnUiMessageDelegate m_messageDelegate;

        private static OnUiMessageDelegateEnum m_messageDelegateEnum;

        /// <summary>
        /// Use to display messages in the Uidialog
        /// </summary>
        public static void Display(String text, eType style)
        {
            string prefixedText;
            if (style == UiMessage.eType.Info)
            {
                // Every style except Info gets the "E!>" prefix, Hidden included. The enum
                // listener receives the text without this prefix.
                prefixedText = "I > ";
            }
            else
            {
                prefixedText = "E!> ";
            }

            prefixedText = prefixedText + text;
            if (m_messageDelegate != null)
            {
                m_messageDelegate.Invoke(prefixedText, (int)style);
            }
            if (m_messageDelegateEnum != null)
            {
                m_messageDelegateEnum.Invoke(text, null, style);
            }
            // Falls back to the console only when no listener is attached.
            if (m_messageDelegate == null && m_messageDelegateEnum == null)
            {
                Console.WriteLine(">" + text);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one prints nothing when no listener is attached.
        /// </summary>
        public static void Display(string text, string detailedMessage, eType messageType)
        {
            if (m_messageDelegate != null)
            {
                // Backward compliant: Dump both message and detailed message
                m_messageDelegate.Invoke(text + " Detail: " + detailedMessage, (int)messageType);
            }
            if (m_messageDelegateEnum != null)
            {
                m_messageDelegateEnum.Invoke(text, detailedMessage, messageType);
            }
        }
        public static void Log(string msg, eType messageType)
        {
            UiMessage.Display(msg, msg, messageType);
        }
        /// <summary>
        /// Registrer an action to do when a new message is to be displayed.
        /// </summary>
        /// <param name="messageDelegate"></param>
        public static void AttachMessageMonitor(OnUiMessageDelegate messageDelegate)
        {
            // Adds to the multicast list. Attaching the same handler twice calls it twice.
            m_messageDelegate += messageDelegate;
        }

        public static void AttachMessageMonitorEnum(OnUiMessageDelegateEnum messageDelegate)
        {
            m_messageDelegateEnum += messageDelegate;
        }
    }
}
