/*
 * Carries the outcome of a delegated command as either a Value or an error flag with its message.
 * GetValue turns an error or a null Value into a thrown Exception, first showing the text to the
 * user when asked, so a caller either inspects the fields or lets GetValue throw.
 */
using Quavoria.Project;

using System;

namespace Quavoria.UP.Client.WebApi
{
    public class CmdDelReturn
    {
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; }
        public object Value { get; set; }

        public CmdDelReturn()
        {  }

        public object GetValue(bool uiMessageDisplay = false)
        {
            if (IsException)
            {
                if (uiMessageDisplay)
                {
                    Quavoria.Project.UiMessage.Display(ExceptionMessage, ExceptionMessage, UiMessage.eType.Error);
                }
                throw new Exception(ExceptionMessage);
            }            

            if (Value == null)
            {
                var msg = "The request did not return a valid value (null).";
                if (uiMessageDisplay)
                {
                    Quavoria.Project.UiMessage.Display(msg, msg, UiMessage.eType.Error);
                }
                throw new Exception(msg);
            }

            return Value;
        }

        /// <summary>
        /// The message is displayed only when detailMessage is non-empty; with the default the
        /// error is just recorded, and GetValue(true) can show it later.
        /// </summary>
        public void SetError(string errorMessage, UiMessage.eType eType = UiMessage.eType.Error, string detailMessage = "")
        {
            if (detailMessage != "")
                Quavoria.Project.UiMessage.Display(errorMessage, detailMessage, eType);

            IsException = true;
            ExceptionMessage = errorMessage;
        }
    }
}
