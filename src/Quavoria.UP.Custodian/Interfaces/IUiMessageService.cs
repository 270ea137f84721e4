/*
 * Contract for a service that routes application message output into logging.
 */
namespace Quavoria.UP.Custodian.Interfaces
{
    public interface IUiMessageService
    {
        void AttachLogging();

    }
}
