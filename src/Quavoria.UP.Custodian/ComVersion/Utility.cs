/*
 * Decides whether a client's API major version can talk to this service by comparing it with the
 * service's own major version; minor versions only matter for the special case of service 1.0.
 */
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.WebApi;

namespace Quavoria.UP.Custodian.ComVersion
{
    public static class Utility
    {
        public static CommunicationValidation CommunicationValidation(int client_major)
        {
            // Client 0 counts as compatible only with service 1.0; against 1.1 or 2.0 it falls
            // through to ClientOutdated.
            if (client_major.Equals(0) && Versions.This.Major.Equals(1) && Versions.This.Minor.Equals(0))
            {
                return Base.WebApi.CommunicationValidation.Compatible;
            }
            if (client_major > Versions.This.Major)
            {
                return Base.WebApi.CommunicationValidation.ServiceOutdated;
            }
            if (client_major == Versions.This.Major)
            {
                return Base.WebApi.CommunicationValidation.Compatible;
            }

            return Base.WebApi.CommunicationValidation.ClientOutdated;

        }
    }
}
