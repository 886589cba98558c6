/*
 * Defines an asynchronous licence backend with an id and a display name. Activation takes an
 * instance name, while validation and deactivation take an instance id, all with the licence key
 * and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace GarveVel.Licensing;

public interface ILicenseProvider
{
	string ProviderId { get; }

	string DisplayName { get; }

	Task<ProviderActivationResult> ActivateAsync(string licenseKey, string instanceName, string machineFingerprint, string nonce, ProModuleRef? proModule, CancellationToken cancellationToken);

	Task<ProviderValidationResult> ValidateAsync(string licenseKey, string instanceId, string machineFingerprint, string nonce, ProModuleRef? proModule, CancellationToken cancellationToken);

	Task DeactivateAsync(string licenseKey, string instanceId, CancellationToken cancellationToken);
}
