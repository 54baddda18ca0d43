/*
 * Keeps spare-parts groups. Each design ID sits in at most one group, each group belongs to one
 * family, and a group's first member is its anchor, which also serves as its group ID. Resolve
 * puts a design into the first family group whose members all lie within 10 of it, using a
 * difference function from the caller, or starts a new group. ResolveFamily instead folds all of a
 * family's groups into the first one. RestoreSnapshot checks a whole snapshot before it replaces
 * the groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Fleet;

public sealed record SparePartsGroupSnapshot(string AnchorDesignId, string FamilyId, string[] MemberIds);
public sealed record SparePartsGroupRegistrySnapshot(SparePartsGroupSnapshot[] Groups);

public sealed class SparePartsGroupRegistry
{
    /// <summary>
    /// Records are immutable, so changes replace the entry at its index with a copy made by with.
    /// The order matters because lookups and joins take the first matching group.
    /// </summary>
    private readonly List<SparePartsGroupSnapshot> groups = new();

    /// <summary>
    /// With no group for the family yet, this delegates to Resolve with a zero difference, which
    /// starts a new group anchored on the design.
    /// </summary>
    public string? ResolveFamily(string designId, string familyId)
    {
        RequireId(designId, nameof(designId));
        RequireId(familyId, nameof(familyId));
        var currentGroup = groups.FirstOrDefault(group => group.MemberIds.Contains(designId, StringComparer.Ordinal));
        if (currentGroup is not null && currentGroup.FamilyId != familyId)
            throw new ArgumentException("Registered design belongs to another family.", nameof(familyId));
        var familyGroups = groups.Where(group => group.FamilyId == familyId).ToArray();
        if (familyGroups.Length == 0)
            return Resolve(designId, familyId, static (_, _) => 0);
        var anchor = familyGroups[0];
        // Gathers the members of every group in the family plus the new design, dropping repeated
        // IDs ordinally.
        var members = familyGroups.SelectMany(group => group.MemberIds).Concat(new[] { designId }).Distinct(StringComparer.Ordinal).ToArray();
        groups[groups.IndexOf(anchor)] = anchor with { MemberIds = members };
        // The other groups are removed only after their members were copied into the anchor group,
        // leaving the family with a single group.
        foreach (var duplicate in familyGroups.Skip(1))
            groups.Remove(duplicate);
        return anchor.AnchorDesignId;
    }

    public void MergeFamilyGroups()
    {
        // Iterates over a copy because ResolveFamily removes merged groups; anchors of groups
        // removed earlier are found as members and change nothing.
        foreach (var group in groups.ToArray())
            ResolveFamily(group.AnchorDesignId, group.FamilyId);
    }

    public string Resolve(string designId, string familyId, Func<string, string, double> difference)
    {
        RequireId(designId, nameof(designId));
        RequireId(familyId, nameof(familyId));
        if (difference is null) throw new ArgumentNullException(nameof(difference));
        // A design that is already registered keeps its group whatever the difference, provided
        // the family matches.
        var current = groups.FirstOrDefault(group => group.MemberIds.Contains(designId, StringComparer.Ordinal));
        if (current is not null)
        {
            if (!string.Equals(current.FamilyId, familyId, StringComparison.Ordinal))
                throw new ArgumentException("Registered design belongs to another family.", nameof(familyId));
            return current.AnchorDesignId;
        }
        for (int index = 0; index < groups.Count; index++)
        {
            var group = groups[index];
            if (!string.Equals(group.FamilyId, familyId, StringComparison.Ordinal)) continue;
            bool canJoin = true;
            // Every member is checked, not just the anchor, and one member more than 10 apart
            // blocks joining. Each value goes through RequireFiniteNonNegative, and anything above
            // 100 throws. Example: differences of 4, 9 and 11 keep the design out of that group.
            foreach (var member in group.MemberIds)
            {
                double amount = difference(designId, member);
                LifecycleCalculator.RequireFiniteNonNegative(amount, nameof(difference));
                if (amount > 100) throw new ArgumentOutOfRangeException(nameof(difference));
                if (amount > 10) canJoin = false;
            }
            if (canJoin)
            {
                groups[index] = group with { MemberIds = group.MemberIds.Concat(new[] { designId }).ToArray() };
                return group.AnchorDesignId;
            }
        }
        // No family group accepted the design, so it anchors a new one-member group and is its own
        // group ID.
        groups.Add(new SparePartsGroupSnapshot(designId, familyId, new[] { designId }));
        return designId;
    }

    public string? GetGroupId(string designId)
    {
        RequireId(designId, nameof(designId));
        return groups.FirstOrDefault(group => group.MemberIds.Contains(designId, StringComparer.Ordinal))?.AnchorDesignId;
    }

    public IReadOnlyList<string> MemberIds(string groupId)
    {
        RequireId(groupId, nameof(groupId));
        var group = groups.FirstOrDefault(item => string.Equals(item.AnchorDesignId, groupId, StringComparison.Ordinal));
        // An unknown group ID yields an empty list; otherwise the read-only wrapper is over the
        // stored array.
        return group is null ? Array.Empty<string>() : Array.AsReadOnly(group.MemberIds);
    }

    public SparePartsGroupRegistrySnapshot CreateSnapshot()
        => new(groups.Select(group => group with { MemberIds = (string[])group.MemberIds.Clone() }).ToArray());

    public void RestoreSnapshot(SparePartsGroupRegistrySnapshot snapshot)
    {
        if (snapshot is null || snapshot.Groups is null) throw new ArgumentException("Invalid parts-group snapshot.", nameof(snapshot));
        var restored = new List<SparePartsGroupSnapshot>();
        // Holds member IDs across all groups, so an ID repeated within one group or across two
        // groups is rejected.
        var members = new HashSet<string>(StringComparer.Ordinal);
        foreach (var group in snapshot.Groups)
        {
            if (group is null) throw new ArgumentException("Missing group.", nameof(snapshot));
            RequireId(group.AnchorDesignId, nameof(snapshot));
            RequireId(group.FamilyId, nameof(snapshot));
            // The anchor must be the first member, matching how Resolve builds new groups.
            if (group.MemberIds is null || group.MemberIds.Length == 0 || !string.Equals(group.MemberIds[0], group.AnchorDesignId, StringComparison.Ordinal))
                throw new ArgumentException("Group must start with its original anchor.", nameof(snapshot));
            foreach (var id in group.MemberIds)
            {
                RequireId(id, nameof(snapshot));
                if (!members.Add(id)) throw new ArgumentException("Design belongs to multiple groups.", nameof(snapshot));
            }
            restored.Add(group with { MemberIds = (string[])group.MemberIds.Clone() });
        }
        // Groups are replaced only after every group has passed validation, so a failed restore
        // leaves the registry as it was.
        groups.Clear();
        groups.AddRange(restored);
    }

    private static void RequireId(string id, string name)
    {
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Identifier must not be empty.", name);
    }
}
