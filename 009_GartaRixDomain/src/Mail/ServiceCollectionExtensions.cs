/*
 * Registers the email service as a singleton, so one instance is shared for the container's
 * lifetime.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Domain.Mail;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddGartaRixEmail(this IServiceCollection serviceCollection) =>
        serviceCollection.AddSingleton<IGartaRixEmailService, GartaRixEmailService>();

}
