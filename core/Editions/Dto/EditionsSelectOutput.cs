/*
 * Holds the full feature list together with every edition and its feature values, for choosing an
 * edition.
 */
using System.Collections.Generic;

namespace Peltafen.Compliance.Editions.Dto
{
    public class EditionsSelectOutput
    {
        public List<FlatFeatureSelectDto> AllFeatures { get; set; }

        public List<EditionWithFeaturesDto> EditionsWithFeatures { get; set; }
    }
}
