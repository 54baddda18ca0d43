/*
 * Tracks which campaign events have already fired as a set of trimmed ids compared ordinally. An
 * id with extra surrounding whitespace counts as the same id, but ids that differ only in case
 * count as two.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignState
    {
        private readonly HashSet<string> _firedEventIds = new HashSet<string>(StringComparer.Ordinal);

        public IReadOnlyCollection<string> FiredEventIds => _firedEventIds;

        /// <summary>
        /// A null or blank id reports false here, whereas TryMarkFired throws for it.
        /// </summary>
        public bool HasFired(string eventId)
        {
            if (string.IsNullOrWhiteSpace(eventId))
            {
                return false;
            }

            return _firedEventIds.Contains(eventId.Trim());
        }

        /// <summary>
        /// Returns false when the trimmed id was already present, so a caller can fire an event
        /// only on the first true; blank ids throw.
        /// </summary>
        public bool TryMarkFired(string eventId)
        {
            if (string.IsNullOrWhiteSpace(eventId))
            {
                throw new ArgumentException("Event id cannot be empty.", nameof(eventId));
            }

            return _firedEventIds.Add(eventId.Trim());
        }

        /// <summary>
        /// Clears first, so a null sequence leaves the set empty. Blank entries are skipped and
        /// repeated ids collapse into one.
        /// </summary>
        public void ReplaceFiredEventIds(IEnumerable<string> firedEventIds)
        {
            _firedEventIds.Clear();
            if (firedEventIds == null)
            {
                return;
            }

            foreach (string eventId in firedEventIds)
            {
                if (!string.IsNullOrWhiteSpace(eventId))
                {
                    _firedEventIds.Add(eventId.Trim());
                }
            }
        }

        /// <summary>
        /// Ordinal sorting gives a stable order that does not depend on the hash set's internal
        /// order.
        /// </summary>
        public IReadOnlyList<string> CreateSnapshot()
        {
            return _firedEventIds.OrderBy(eventId => eventId, StringComparer.Ordinal).ToArray();
        }
    }
}
