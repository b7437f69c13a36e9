using System.Linq;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix.Operational
{
    /// <summary>
    /// Maps the value of a classified concept to the decision of its level (or the level's name).
    /// </summary>
    public class ResultMappingService
    {
        private readonly ConceptCollection _concepts;

        public ResultMappingService(ConceptCollection concepts)
        {
            _concepts = concepts;
        }

        /// <summary>
        /// With a complement matrix the value is read from the other end of the levels' scale.
        /// </summary>
        public string GetOperationalDecision(string key, RiskAssessmentConcept concept, ConceptCollection concepts, bool hasComplement = false)
        {
            var definition = (concepts ?? _concepts).GetResult(null, concept.VariableId);
            var value = concept.Igr;
            if (hasComplement && value != null && definition.Levels.Any(l => l.From != null) && definition.Levels.Any(l => l.To != null))
            {
                value = definition.Levels.Min(l => l.From) + definition.Levels.Max(l => l.To) - value;
            }

            var level = definition.Classify(value);
            return level?.Decision ?? level?.Name;
        }
    }
}
