using System.Net.Http.Headers;
using System.Text;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service;

/// <summary>
/// Posts a fax status as JSON to a queue's webhooks.
/// </summary>
public class WebhookClient
{
    private readonly ILogger _logger;
    private readonly IDataProtector _protector;

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

    public WebhookClient(ILogger logger, IDataProtector protector)
    {
        _logger = logger;
        _protector = protector;
    }

    /// <summary>
    /// Posts the value to webhook.Url with its headers and, when it has credentials, Basic
    /// authentication (the password is stored protected). Without Validate, any server
    /// certificate is accepted. Failures are logged and reported as false.
    /// </summary>
    public async Task<bool> PostAsync(Webhook webhook, object value)
    {
        try
        {
            using var handler = new HttpClientHandler();
            if (!webhook.Validate)
                handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
            using var client = new HttpClient(handler) { Timeout = Timeout };
            using var request = new HttpRequestMessage(HttpMethod.Post, webhook.Url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json")
            };
            if (webhook.HasCredentials)
            {
                var creds = $"{webhook.User}:{_protector.TryUnprotect(webhook.Password)}";
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(creds.GetBytes()));
            }
            if (webhook.Headers != null)
            {
                foreach (var header in webhook.Headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            using var response = await client.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                _logger.LogWarning($"webhook {webhook.Url}: {(int)response.StatusCode} {response.ReasonPhrase}");
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.LogError($"webhook {webhook.Url}: {ex.Message}");
            return false;
        }
    }
}
