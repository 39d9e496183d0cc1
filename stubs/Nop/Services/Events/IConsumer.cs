// Stand-in for nopCommerce's Nop.Services: the event consumer interface.
namespace Nop.Services.Events;

/// <summary>
/// Handles published events of type <typeparamref name="T"/>.
/// </summary>
public interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}
