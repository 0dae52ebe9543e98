// Stand-in for Plugin.Fingerprint (Touch/Face ID), a sign-in service: on the stand-in phone it is not available.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// Fingerprint sign-in always reports as unavailable here, and every authentication ends
    /// NotAvailable without a prompt, unlike the real plugin, which asks the device.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        NotAvailable
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;

        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
        }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoFingerprint();

        class NoFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(false);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default) =>
                Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.NotAvailable });
        }
    }
}
