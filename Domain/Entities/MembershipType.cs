/*
 * A membership type with an internal name, a display name, a decimal fee, an optional description,
 * an active flag and a sort order. Each field is changed through its own Set method.
 */
namespace MembershipPortal.Domain.Entities;

public class MembershipType
{
    public MembershipType(string name, string displayName, decimal fee, string? description, bool isActive, int sortOrder)
    {
        Name = name;
        DisplayName = displayName;
        Fee = fee;
        Description = description;
        IsActive = isActive;
        SortOrder = sortOrder;
    }

    /// <summary>
    /// Id has no initializer and no setter method, so it is 0 on a new instance, unlike the Guid
    /// ids that other entities generate themselves.
    /// </summary>
    public int Id { get; private set; }
    public string Name { get; private set; }
    public string DisplayName { get; private set; }
    public decimal Fee { get; private set; }
    public string? Description { get; private set; }
    public bool IsActive { get; private set; }
    public int SortOrder { get; private set; }

    public void SetName(string name) => Name = name;
    public void SetDisplayName(string displayName) => DisplayName = displayName;
    public void SetFee(decimal fee) => Fee = fee;
    public void SetDescription(string? description) => Description = description;
    public void SetIsActive(bool isActive) => IsActive = isActive;
    public void SetSortOrder(int sortOrder) => SortOrder = sortOrder;
}
