/*
 * Declares the delegate type that resolves a service from its key.
 */
namespace GartaRix.DependencyInjection
{
    public delegate TService KeyedServiceProvider<TKey, TService>(TKey key);
}
