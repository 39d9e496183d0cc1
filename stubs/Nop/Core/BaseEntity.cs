// Stand-in for nopCommerce's Nop.Core: the base class of every entity.
namespace Nop.Core;

/// <summary>
/// Base class of the persisted entities; every table has an integer identity key.
/// </summary>
public abstract class BaseEntity
{
    /// <summary>
    /// Gets or sets the entity identifier.
    /// </summary>
    public int Id { get; set; }
}
