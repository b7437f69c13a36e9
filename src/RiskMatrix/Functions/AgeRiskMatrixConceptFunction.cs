/*
 * Produces a risk score (IGR) from a person's age in whole years, for use as one concept of the
 * risk matrix. ComputeIgr loads the person, finds the single configured range that contains the
 * age, and takes that range's IGR unless map options supply an override. The remaining methods
 * describe a single numeric age input and a default map option to the matrix configuration
 * screens.
 */
using Abp;
using Abp.Json;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.RiskMatrix;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.RiskMatrix.PolicyManager;

namespace Peltafen.Compliance.RiskMatrix.Functions
{
    public class AgeRiskMatrixConceptFunction : ComplianceDomainServiceBase , IRiskMatrixConceptFunction
    {
        public string FunctionName => "age";

        public string DisplayName => "Edad";

        public string Description => "Califica a partir de la edad de la persona.";

        public IgrMapMode IgrMapMode => IgrMapMode.Direct;

        public ComputationResult ComputeIgr(ComplianceDbContext cntx, int tenantId, long personId, DateTime? fromPeriod, DateTime? toPeriod, FunctionParameterCollection parameters, RangeConceptItemCollection rangeItems, FunctionConceptIgrMapOptionCollection igrMapOptions)
        {
            // Filters on both tenant and id; SingleOrDefault throws if more than one row matches.
            var person = cntx.Persons.AsNoTracking().Where(p => p.TenantId == tenantId && p.Id == personId).SingleOrDefault();
            if (null == person) throw new InvalidOperationException($"No se encuentra la persona.");

            // Only the presence of a parameter named "age" is checked; its value is not read,
            // because the age always comes from the stored birth date.
            var ageInYearParameter = parameters.SingleOrDefault(p => p.Name == $"age");
            if (null == ageInYearParameter) throw new InvalidOperationException($"No se encuentra el parámetro edad.");

            var birthDate = (DateTime)person.FechaNacimiento;
            // Starts from the difference in calendar years, then subtracts one if this year's
            // birthday has not come yet. For example, born in month 10 with today in month 3 and a
            // year difference of 24, the birthday is still ahead, so the age is 23.
            decimal age = DateTime.Today.Year - birthDate.Year;
            if (birthDate.Date.AddYears((int)age) > DateTime.Today) age--;

            // Both bounds are inclusive and a null To leaves the range open-ended. If ranges
            // overlap at the age, SingleOrDefault throws.
            var rangeItem = rangeItems.SingleOrDefault(r => r.From <= age && ( null == r.To || r.To >= age));
            if (null == rangeItem) throw new InvalidOperationException($"No se encuentra el rango de edad.");

            decimal igr = rangeItem.Igr;
            // When map options exist, they replace the range IGR. The option must match both the
            // age text (for example "23") and the range name, or the computation fails.
            if(igrMapOptions?.Length > 0)
            {
                var igrOption = igrMapOptions?.FirstOrDefault(o => o.FunctionParameterValue == age.ToString() && o.ConceptValue == rangeItem.Name);
                if (null == igrOption) throw new InvalidOperationException($"no se encuentra el factor de riesgo asociado a la edad: {age}.");
                igr = igrOption.Igr;
            }

            return new ComputationResult(igr);

        }

        /// <summary>
        /// Offers one default option: the age parameter paired with a JSON-encoded "Bajo" concept
        /// value.
        /// </summary>
        public FunctionIgrMapOptionDescriptor[] GetIgrMapOptions(int? tenantId)
        {
            return new FunctionIgrMapOptionDescriptor[]
            {
                new FunctionIgrMapOptionDescriptor {
                    FunctionParameterName = $"age",
                    ConceptValue = new NameValue("Bajo", "Bajo").ToJsonString()
            }
            };
        }

        /// <summary>
        /// Ignores every input and always returns the age key as the only choice.
        /// </summary>
        public NameValue[] GetParameterOptions(int? tenantId, ComplianceDbContext cntx, string parameterName, NameValue[] parameters)
        {
            return new NameValue[]
            {
                        new NameValue(
                            $"{ FormCustomerExtensions.AgeKey }",
                            $"{ FormCustomerExtensions.AgeKey }"
                            ),
            };
        }


        /// <summary>
        /// Declares one required numeric input that accepts typed text.
        /// </summary>
        public FunctionParameterDescriptor[] GetParameters(int? tenantId, ComplianceDbContext cntx)
        {

            return new FunctionParameterDescriptor[]
            {
                 new FunctionParameterDescriptor {
                        Name = FormCustomerExtensions.AgeKey,
                        DisplayName = FormCustomerExtensions.AgeKey,
                        Description = "Edad",
                        ParameterType = ParameterType.Input,
                        DataTypeName = "number",
                        IsRequired = true,
                        AllowsTextInput = true
                }
            };

        }
    }
}
