/*
 * Forwards messages raised through UiMessage to the injected ILogger. AttachLogging registers
 * RouteLogging as a monitor, and after that each message is logged at a level chosen from its
 * type. Nothing reaches the logger through this class until AttachLogging has been called.
 */
using Quavoria.UP.Custodian.Interfaces;
using Quavoria.Project;
using Microsoft.Extensions.Logging;

namespace Quavoria.UP.Custodian.Services
{
    public class UiMessageService : IUiMessageService
    {

        private readonly ILogger<UiMessageService> _logger;

        public UiMessageService(ILogger<UiMessageService> logger)
        {
            _logger = logger;
        }

        public void AttachLogging()
        {
            UiMessage.AttachMessageMonitorEnum(RouteLogging);
        }

        private void RouteLogging(string msg, string dmsg, UiMessage.eType eType)
        {
            // Example: msg "Saved" and dmsg "file.xml" are logged as "Saved: file.xml".
            var message = msg + ": " + dmsg;
            switch (eType)
            {
                case UiMessage.eType.Debug:
                    _logger.LogDebug(message);
                    break;
                case UiMessage.eType.Info:
                // Highlight has no logger level of its own and is logged as information, just as
                // Fatal shares Error below.
                case UiMessage.eType.Highlight:
                    _logger.LogInformation(message);
                    break;
                case UiMessage.eType.Warning:
                    _logger.LogWarning(message);
                    break;
                case UiMessage.eType.Error:
                case UiMessage.eType.Fatal:
                    _logger.LogError(message);
                    break;
                // Types not listed here are dropped without being logged.
                default:
                    return;
            }
        }

    }
}
