/*
 * Evaluates one entity against a matrix configuration and saves the result. It also loads matrix
 * configurations through a cache that is checked against the stored row, and checks that function
 * parameters name existing concepts. Evaluation runs three passes over the concepts, each reading
 * the values written by the passes before. It then picks the highest good and bad concepts and
 * either adds a new assessment or reuses the entity's latest one when its matrix hash is
 * unchanged.
 */
using Abp.Collections.Extensions;
using Abp.Dependency;
using Abp.Domain.Uow;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Linq;
using System.Threading.Tasks;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.RiskMatrix.Functions;
using Peltafen.Compliance.RiskMatrix.Operational;
using Peltafen.Compliance.RiskMatrix.Parametrization;

namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentService : ComplianceDomainServiceBase, IDisposable
    {

        /// <summary>
        /// Saves through SaveChanges on the given context and returns the saved assessment; it
        /// returns null only when dropIfEqualsToPrevious is true and the hash equals the latest
        /// stored one.
        /// </summary>
        public RiskAssessment ExecuteRiskEvaluation(ComplianceDbContext cntx, MatrixConfiguration matrix, long entityId, bool dropIfEqualsToPrevious = false)
        {
            var assessment = new RiskAssessment(matrix, cntx.Services);
            var scope = new AbpZeroGenericLocalizableScope();

            var c = matrix.Concepts.OrderBy(x => x.Order);
            foreach (var concept in c)
            {
                Logger.Debug($"Evaluating {concept.Name}");
                // Concepts are calculated in Order, so when CalculateValue calls this lookup, the
                // list holds only concepts evaluated before this one.
                var value = concept.CalculateValue(matrix, cntx.Services, entityId,
                    x => assessment.Concepts.Where(r => r.Concept.Name == x));
                var val = new RiskAssessmentConcept { Concept = concept, Value = value };

                assessment.Concepts.Add(val);
            }

            var calcs = assessment.Concepts.Where(x => x.Concept is FunctionConcept).ToList();
            calcs.ForEach(x => Logger.Debug($"Position #1: {x.ToJson()}"));
            // Second pass, run after every concept has a first value: concepts with a lambda
            // expression are recomputed over the whole list.
            foreach (var concept in assessment.Concepts.Where(x => x.Concept.LambdaExp != null).ToList())
            {
                Logger.Debug($"Processing column concept: {concept.Concept.Name}");
                concept.Value = concept.Concept.EvaluateLambdaOn(assessment.Concepts);
            }
            calcs = assessment.Concepts.Where(x => x.Concept is FunctionConcept).ToList();
            calcs.ForEach(x => Logger.Debug($"Position #2: {x.ToJson()}"));

            // Third pass: every non-function concept is replaced by its weighted value, which sees
            // the lambda results of the second pass.
            foreach (var concept in assessment.Concepts.Where(x => !(x.Concept is FunctionConcept)).ToList())
            {
                concept.Value = concept.Concept.EvaluateOverWeighting(assessment.Concepts);
            }
            calcs = assessment.Concepts.Where(x => x.Concept is FunctionConcept).ToList();
            calcs.ForEach(x => Logger.Debug($"Position #3: {x.ToJson()}"));

            // Picks the GoodType concept with the largest value; Trim('-') drops minus signs, so
            // -7 and 7 rank the same. First always finds a match because the first pass added one
            // entry per matrix concept.
            var good = matrix.Concepts.Where(x => x.ValueType == RiskAssessmentValueTypes.GoodType).Select(x =>
            {
                return new
                {
                    item = x,
                    indexer = assessment.Concepts.First(c => c.Concept.Name == x.Name)
                    .Value.ToJson().Trim('-').AsDecimal()
                };
            }).OrderByDescending(x => x.indexer).FirstOrDefault()?.item;

            var bad = matrix.Concepts.Where(x => x.ValueType == RiskAssessmentValueTypes.BadType).Select(x =>
            {
                return new
                {
                    item = x,
                    indexer = assessment.Concepts.First(c => c.Concept.Name == x.Name)
                    .Value.ToJson().Trim('-').AsDecimal()
                };
            }).OrderByDescending(x => x.indexer).FirstOrDefault()?.item;

            var prev = cntx.RiskAssessments.OrderByDescending(x => x.CreationTime).FirstOrDefault(x => x.EntityId == entityId && x.MatrixConfigurationId == matrix.Record.Id);
            assessment.Peformance = scope.GetRegistry();
            // When the latest stored assessment for this entity and matrix has the same hash, the
            // stored row either takes the new output and is reused, or, with the drop flag,
            // nothing is saved.
            if (prev?.MatrixHash == assessment.MatrixHash)
            {
                if (!dropIfEqualsToPrevious)
                {
                    prev.OutputId = assessment.OutputId;
                    prev.Output = assessment.Output;
                    assessment = prev;
                }
                else
                {
                    return null;
                }
            }

            assessment.Valid = cntx.Entities(matrix).CountAsync(x => x.Id == entityId).GetAwaiter().GetResult() > 0;
            assessment.EntityId = entityId;
            // Result is parsed from the bad concept's first value and stays null when the matrix
            // has no BadType concept.
            assessment.Result = bad == null ? null : decimal.Parse(assessment.GetConceptFirstValue(bad));
            assessment.ResultConcept = assessment.GetConceptFirstValue(bad);
            assessment.ResultItem = bad;
            assessment.GoodResult = good == null ? null : decimal.Parse(assessment.GetConceptFirstValue(good));
            assessment.GoodResultConcept = assessment.GetConceptFirstValue(good);
            assessment.GoodResultItem = good;
            // A reused stored row keeps its Id and is updated, so an unchanged risk adds no new
            // row; a new assessment is added.
            if (assessment.Id > 0)
            {
                cntx.RiskAssessments.Update(assessment);
            }
            else
            {
                cntx.RiskAssessments.Add(assessment);
            }

            cntx.SaveChanges();

            return assessment;
        }

        public async Task<MatrixConfiguration> GetMatrixConfigurationAsync(ComplianceDbContext cntx, long matrixId)
        {
            var val = new { hash = "", matrixId };
            // Entries live one day at most. The matrix row is read without tracking, and its
            // stored configuration is converted through JSON into a MatrixConfiguration.
            var cache = await CacheManager.GetOrCreateAsync($"compliance.RiskMatrix.Jobs.MatrixConfiguration#2{matrixId}", async o =>
            {
                var matrix = await cntx.RiskMatrix.AsNoTracking().FirstOrDefaultAsync(x => x.Id == matrixId);

                var configuration = matrix.Configuration.ToJson();
                matrix.MatrixConfiguration = configuration.ConvertToMatrixConfiguration();
                o.AbsoluteExpiration = DateTimeOffset.Now.AddDays(1);
                val = new { hash = matrix.CalculateHash(), matrixId = matrix.Id };

                var res = At(matrix.MatrixConfiguration);
                // The loaded row goes into the result's Record so later checks can compare its Id
                // and hash with the stored row.
                res.Record.Replace(matrix);

                // Validation runs inside the factory, so a configuration with a dangling function
                // reference throws before it is returned.
                ValidateMatrixConfiguration(res);

                return res;
            });

            // val is filled only when the factory runs; on a cache hit it is read from the stored
            // row, and a configuration that no longer matches it is dropped and read again.
            if (val.hash == "")
            {
                val = new { hash = (await cntx.RiskMatrix.AsNoTracking().FirstOrDefaultAsync(x => x.Id == matrixId)).CalculateHash(), matrixId };
            }

            if (cache.Record.Id != val.matrixId || val.hash != cache.Record.CalculateHash())
            {
                CacheManager.Remove($"compliance.RiskMatrix.Jobs.MatrixConfiguration#2{matrixId}");
                cache = await GetMatrixConfigurationAsync(cntx, matrixId);
            }

            return cache;
        }

        /// <summary>
        /// Throws CalculationException for the first Function-type static parameter whose value
        /// names no concept of the matrix. For example, a parameter 'Fn' on concept 'Score'
        /// pointing at 'Total' fails when no concept is named 'Total'.
        /// </summary>
        public void ValidateMatrixConfiguration(MatrixConfiguration matrix)
        {
            // validate matrix
            var funcs = matrix.Concepts.SelectMany(x =>
            {
                return x.GetStaticParameters().Where(t =>
                    t.ValueType == RiskAssessmentConceptParameterValueType.Function).Select(t => new { concept = x, param = t, val = t.Value as string });
            });

            foreach (var func in funcs)
            {
                if (matrix.Concepts.Any(x => x.Name == func.val))
                {
                    continue;
                }

                throw new CalculationException($"Function: {func.concept.Name}, property: {func.param.Name} references to a non-existing " +
                    $"function '{func.val}'");
            }
        }

        public void Dispose()
        {
        }
    }
}
