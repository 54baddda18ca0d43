/*
 * Follows source links from a subject id back to the earliest version it can reach. A blank id
 * yields an empty string.
 */
using System;
using System.Collections.Generic;

namespace GalviVo.Core.Research;

public static class ResearchVersionLineage
{
    public static string ResolveRootSubjectId(string subjectId, IReadOnlyDictionary<string, string> sourceSubjectIdBySubjectId)
    {
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            return string.Empty;
        }

        if (sourceSubjectIdBySubjectId is null)
        {
            throw new ArgumentNullException(nameof(sourceSubjectIdBySubjectId));
        }

        // Trace: with A→B and B blank, the result is B. If B has no entry, or the links form a
        // cycle such as A→B→A, the starting id A comes back unchanged.
        var visited = new HashSet<string>(StringComparer.Ordinal);
        string current = subjectId;
        while (true)
        {
            if (!visited.Add(current))
            {
                return subjectId;
            }

            if (!sourceSubjectIdBySubjectId.TryGetValue(current, out string source) || string.IsNullOrWhiteSpace(source))
            {
                return current;
            }

            if (!sourceSubjectIdBySubjectId.ContainsKey(source))
            {
                return subjectId;
            }

            current = source;
        }
    }
}
