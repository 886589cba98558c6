/*
 * Sends license activation, validation and deactivation to one licensing service as JSON POSTs and
 * maps each reply to a provider result. All three go through PostAsync. It builds the URL from the
 * trimmed base, a shared path segment and the path for that operation. It turns 5xx, 408 and 429
 * statuses, a null body and an unparseable body into LicenseServerUnavailableException, so callers
 * can tell an unreachable service from a refusal. Only activation and validation carry the
 * optional Pro module ids.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Annotations;
using GarveVel.Core;
using GarveVel.Text;

namespace GarveVel.Licensing;

/// <summary>
/// Posts license activation, validation and deactivation requests to the licensing service for
/// both the base license and Pro modules.
/// </summary>
public class StripeProvider : ILicenseProvider
{
    public const string Id = "stripe";
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    /// <param name="baseUrl">
    /// Overrides the licensing service base URL; by default it is taken from
    /// <see cref="WebsiteLinks.ApiUrl"/>.
    /// </param>
    public StripeProvider(HttpClient httpClient, string? baseUrl = null)
    {
        _http = httpClient;
        // Trailing slashes are trimmed before PostAsync appends path text to this base.
        _baseUrl = (baseUrl ?? WebsiteLinks.ApiUrl(StringTable.GetText10())).TrimEnd('/');
    }

    public string ProviderId => StringTable.GetText11();
    public string DisplayName => StringTable.GetText12();

    public async Task<ProviderActivationResult> ActivateAsync(
        string licenseKey, string instanceName, string machineFingerprint, string nonce,
        ProModuleRef? proModule, CancellationToken cancellationToken)
    {
        // A null proModule leaves MasterId and ModuleId null, which targets the base license.
        var r = await PostAsync<LicenseActivateResponse>(
            StringTable.GetText16(),
            new ActivateRequest
            {
                LicenseKey = licenseKey,
                InstanceName = instanceName,
                MachineFingerprint = machineFingerprint,
                Nonce = nonce,
                MasterId = proModule?.MasterId,
                ModuleId = proModule?.ModuleId
            },
            cancellationToken);
        // A reply that claims activation but lacks a token still counts as failure. The service's
        // own error text takes precedence over the generic message.
        if (!r.Activated || r.Token is null)
            return new ProviderActivationResult { Succeeded = false, Error = r.Error ?? SharedStrings.LicenseActivationFailed };
        return new ProviderActivationResult { Succeeded = true, Token = r.Token };
    }

    public async Task<ProviderValidationResult> ValidateAsync(
        string licenseKey, string instanceId, string machineFingerprint, string nonce,
        ProModuleRef? proModule, CancellationToken cancellationToken)
    {
        var r = await PostAsync<LicenseValidateResponse>(
            StringTable.GetText19(),
            new ValidateRequest
            {
                LicenseKey = licenseKey,
                InstanceId = instanceId,
                MachineFingerprint = machineFingerprint,
                Nonce = nonce,
                MasterId = proModule?.MasterId,
                ModuleId = proModule?.ModuleId
            },
            cancellationToken);
        // Validity is checked before the token, so a refusal keeps the service's reason. Only a
        // valid reply with no token gets the verification-failed message.
        if (!r.Valid)
            return new ProviderValidationResult { IsValid = false, Error = r.Error ?? SharedStrings.LicenseNoLongerValid };
        if (r.Token is null)
            return new ProviderValidationResult { IsValid = false, Error = SharedStrings.LicenseVerificationFailed };
        return new ProviderValidationResult { IsValid = true, Token = r.Token };
    }

    public async Task DeactivateAsync(string licenseKey, string instanceId, CancellationToken cancellationToken)
    {
        var r = await PostAsync<LicenseDeactivateResponse>(
            StringTable.GetText17(),
            new DeactivateRequest
            {
                LicenseKey = licenseKey,
                InstanceId = instanceId
            },
            cancellationToken);
        // Unlike activation and validation, a refused deactivation throws rather than returning a
        // result object.
        if (!r.Deactivated)
            throw new InvalidOperationException(r.Error ?? SharedStrings.LicenseDeactivateRefused);
    }

    private async Task<T> PostAsync<T>(string path, object body, CancellationToken cancellationToken)
        where T : class
    {
        using var response = await _http.PostAsJsonAsync(_baseUrl + StringTable.GetText18() + path, body, cancellationToken);

        var status = response.StatusCode;
        // These statuses are raised before the body is read. Any other status, including other 4xx
        // codes, falls through to parsing so its JSON body can carry the outcome and error.
        if ((int)status >= 500 ||
            status == HttpStatusCode.RequestTimeout || status == (HttpStatusCode)429)
            throw new LicenseServerUnavailableException(status, null);

        var text = await response.Content.ReadAsStringAsync();
        try
        {
            var parsed = JsonSerializer.Deserialize<T>(text);
            // A body of the JSON literal null deserializes to null and is treated like an
            // unavailable service.
            return parsed ?? throw new LicenseServerUnavailableException(status, null);
        }
        catch (JsonException e)
        {
            // The JsonException is passed along as the inner cause for diagnosis.
            throw new LicenseServerUnavailableException(status, e);
        }
    }
}
