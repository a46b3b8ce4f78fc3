// Stand-in for Galaxy.Api's global listeners (auth, services connection state); they register with the peer, so without one making them fails.
using System;

namespace Galaxy.Api
{
    public enum GogServicesConnectionState
    {
        GOG_SERVICES_CONNECTION_STATE_UNDEFINED,
        GOG_SERVICES_CONNECTION_STATE_CONNECTED,
        GOG_SERVICES_CONNECTION_STATE_DISCONNECTED,
        GOG_SERVICES_CONNECTION_STATE_AUTH_LOST
    }

    public abstract class GalaxyListener : IDisposable
    {
        protected GalaxyListener()
        {
            // RegisterListener always throws, so constructing any listener fails here. In the SDK,
            // a global listener registers itself and then gets callbacks.
            GalaxyInstance.RegisterListener(this);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public abstract class IAuthListener : GalaxyListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE,
            FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN,
            FAILURE_REASON_CONNECTION_FAILURE,
            FAILURE_REASON_NO_LICENSE,
            FAILURE_REASON_INVALID_CREDENTIALS,
            FAILURE_REASON_GALAXY_NOT_INITIALIZED,
            FAILURE_REASON_EXTERNAL_SERVICE_FAILURE
        }

        public abstract void OnAuthSuccess();

        public abstract void OnAuthFailure(FailureReason failureReason);

        public abstract void OnAuthLost();
    }

    public abstract class GlobalAuthListener : IAuthListener
    {
    }

    public abstract class GlobalGogServicesConnectionStateListener : GalaxyListener
    {
        public abstract void OnConnectionStateChange(GogServicesConnectionState connectionState);
    }
}
