using System;
using System.Collections.Generic;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Factories
{
    /// <summary>
    /// One producible aircraft design: its id, name and the built aircraft that prices and
    /// qualifies it.
    /// </summary>
    public sealed class FactoryAircraftTypeCatalogItem
    {
        public FactoryAircraftTypeCatalogItem(string designId, string displayName, Aircraft.Aircraft aircraft)
        {
            DesignId = designId ?? throw new ArgumentNullException(nameof(designId));
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            Aircraft = aircraft ?? throw new ArgumentNullException(nameof(aircraft));
        }

        public string DesignId { get; }
        public string DisplayName { get; }
        public Aircraft.Aircraft Aircraft { get; }

        /// <summary>
        /// Categories the aircraft qualifies for without a year's tightened profile.
        /// </summary>
        public IReadOnlyList<AircraftCategory> QualifiedCategories =>
            new AircraftCategoryQualificationEvaluator().GetQualifiedCategories(Aircraft);

        public IReadOnlyList<AircraftCategory> GetQualifiedCategoriesForYear(int year) =>
            new AircraftCategoryQualificationEvaluator().GetQualifiedCategories(Aircraft, year);
    }
}
