/*
 * Evaluates person rules against three data sets: the person, its addresses and its activities.
 * GetDataSetsAsync declares which columns a condition may name, and the EmpresaId column is left
 * out when people are shared between companies. GetDataSetColumnOptions lists the values a
 * reference or boolean column can take. ExecuteRuleAsync loads the person's rows within a unit of
 * work set to the tenant, and checks each condition with Meets. A rule holds only when every
 * condition finds at least one row that meets it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Abp;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.UI;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Rules;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// The data sets of a person: the person, its addresses and its activities; a condition on addresses or
    /// activities holds when one of them meets it.
    /// </summary>
    public partial class PersonSegmentedInfoService
    {
        /// <summary>
        /// These names are the keys a condition's DataSet must equal, and the keys of the rows
        /// ExecuteRuleAsync loads.
        /// </summary>
        private const string PersonDataSet = "Person";
        private const string DomicilioDataSet = "PersonDomicilio";
        internal const string ActividadDataSet = "PersonActividad";

        /// <summary>
        /// Meets accepts only these operators and throws on any other.
        /// </summary>
        private static readonly string[] Operators = { "=", "<>", "<", ">", "<=", ">=", "LIKE" };

        public ISettingManager SettingManager { get; set; }

        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        public IRepository<Person, long> PersonRepository { get; set; }

        public IRepository<Domicilio, long> DomicilioRepository { get; set; }

        public IRepository<PersonActividad, long> PersonActividadRepository { get; set; }

        /// <summary>
        /// Whether the companies of the tenant share one register of persons (then a person's company is no data).
        /// </summary>
        private bool isSharingPeopleBetweenEmpresas()
        {
            // When this is true, GetDataSetsAsync omits EmpresaId, so a rule condition on that
            // column is refused.
            return SettingManager.GetSettingValue<bool>(AppSettings.People.SharePeopleBetweenEmpresas);
        }

        private Task<List<DataSet>> GetDataSetsAsync(int tenantId, bool isSharingPeopleBetweenEmpresas)
        {
            // Each column's name is the property name that IDataModel.GetValue is asked for. The
            // second argument is its label, and the type decides how its options are listed.
            var personColumns = new List<DataSetColumn>
            {
                new DataSetColumn(nameof(Person.TipoDocumentoIdentidadId), "Tipo de documento", ColumnType.Reference),
                new DataSetColumn(nameof(Person.DocumentNumber), "Número de documento", ColumnType.String),
                new DataSetColumn(nameof(Person.LastNames), "Apellidos", ColumnType.String),
                new DataSetColumn(nameof(Person.FirstNames), "Nombres", ColumnType.String),
                new DataSetColumn(nameof(Person.FechaNacimiento), "Fecha de nacimiento", ColumnType.Date),
                new DataSetColumn(nameof(Person.Nationality), "Nacionalidad", ColumnType.Reference),
                new DataSetColumn(nameof(Person.IsCustomer), "Es cliente", ColumnType.Boolean),
                new DataSetColumn(nameof(Person.IsSupplier), "Es proveedor", ColumnType.Boolean)
            };
            if (!isSharingPeopleBetweenEmpresas)
            {
                personColumns.Add(new DataSetColumn(nameof(Person.EmpresaId), "Empresa", ColumnType.Reference));
            }

            return Task.FromResult(new List<DataSet>
            {
                new DataSet(PersonDataSet, personColumns.ToArray()),
                new DataSet(DomicilioDataSet, new[]
                {
                    new DataSetColumn(nameof(Domicilio.PaisId), "País", ColumnType.Reference),
                    new DataSetColumn(nameof(Domicilio.ProvinciaId), "Provincia", ColumnType.Reference),
                    new DataSetColumn(nameof(Domicilio.City), "Ciudad", ColumnType.String)
                }),
                new DataSet(ActividadDataSet, new[]
                {
                    new DataSetColumn(nameof(PersonActividad.DescriptiveId), "Canal de distribución", ColumnType.Reference),
                    new DataSetColumn(nameof(PersonActividad.CodigoActividad), "Código de actividad", ColumnType.String)
                })
            });
        }

        private async Task<NameValue[]> GetDataSetColumnOptions(int? tenantId, DataSetColumn dataSetColumn)
        {
            using (var uow = UnitOfWorkManager.Begin())
            using (UnitOfWorkManager.Current.SetTenantId(tenantId))
            {
                // Reference columns list their rows as name and id. Nationality is the exception
                // and uses the country's name for both, so its value is a name and not an id.
                // Boolean columns offer "True" and "False". Any other column has no options.
                var options = dataSetColumn.Name switch
                {
                    nameof(Person.TipoDocumentoIdentidadId) => (await _identifierRepository.GetAllListAsync()).Select(x => new NameValue(x.Name, x.Id.ToString())),
                    nameof(Person.Nationality) => (await _countryRepository.GetAllListAsync()).Select(x => new NameValue(x.Name, x.Name)),
                    nameof(Person.EmpresaId) => (await _empresaRepository.GetAllListAsync()).Select(x => new NameValue(x.Nombre, x.Id.ToString())),
                    nameof(Domicilio.PaisId) => (await _paisRepository.GetAllListAsync()).Select(x => new NameValue(x.PaisName, x.Id.ToString())),
                    nameof(Domicilio.ProvinciaId) => (await _provinciaRepository.GetAllListAsync()).Select(x => new NameValue(x.ProvinciaName, x.Id.ToString())),
                    nameof(PersonActividad.DescriptiveId) => (await _descriptiveRepository.GetAllListAsync(x => x.PartitionKey == DescriptiveTypes.CanalesDistribucion)).Select(x => new NameValue(x.Name, x.Id.ToString())),
                    _ when dataSetColumn.Type == ColumnType.Boolean => new[] { new NameValue("Sí", bool.TrueString), new NameValue("No", bool.FalseString) },
                    _ => Enumerable.Empty<NameValue>()
                };
                // Options are sorted by their shown name and materialized before the unit of work
                // completes.
                var result = options.OrderBy(x => x.Name).ToArray();
                await uow.CompleteAsync();
                return result;
            }
        }

        /// <summary>
        /// The rule holds when each of its conditions holds on the person's data; a condition on a data set or
        /// column this service does not offer is refused.
        /// </summary>
        private async Task<RuleResult> ExecuteRuleAsync(int? tenantId, long personId, Rule rule, bool isSharingPeopleBetweenEmpresas)
        {
            // A null tenant is passed on as 1 here but stays null in the unit of work below.
            var dataSets = await GetDataSetsAsync(tenantId.GetValueOrDefault(1), isSharingPeopleBetweenEmpresas);
            var result = new RuleResult { Rule = rule, PersonId = personId };

            using (var uow = UnitOfWorkManager.Begin())
            using (UnitOfWorkManager.Current.SetTenantId(tenantId))
            {
                // All rows are read once per rule: exactly one person row, and zero or more
                // address and activity rows.
                var rows = new Dictionary<string, IDataModel[]>
                {
                    [PersonDataSet] = new IDataModel[] { await PersonRepository.GetAsync(personId) },
                    [DomicilioDataSet] = (await DomicilioRepository.GetAllListAsync(x => x.PersonId == personId)).ToArray<IDataModel>(),
                    [ActividadDataSet] = (await PersonActividadRepository.GetAllListAsync(x => x.PersonId == personId)).ToArray<IDataModel>()
                };

                foreach (var condition in rule.Conditions)
                {
                    var dataSet = dataSets.FirstOrDefault(x => x.Name == condition.DataSet);
                    // A data set or column that GetDataSetsAsync does not declare stops the whole
                    // rule with an error, even when other conditions have already matched.
                    if (dataSet == null || dataSet.Columns.All(x => x.Name != condition.Column))
                    {
                        throw new UserFriendlyException($"{ServiceName}: {condition.DataSet}.{condition.Column} is not a column of its data sets.");
                    }

                    // A condition matches when any row meets it. A person with no addresses never
                    // matches an address condition, not even "=" against an empty value, and Meets
                    // is never called for it.
                    if (rows[dataSet.Name].Any(row => Meets(row.GetValue(condition.Column), condition.Operator, condition.Value)))
                    {
                        result.MatchedConditions.Add(condition);
                    }
                }

                await uow.CompleteAsync();
            }

            // Each condition is added at most once, so equal counts mean every condition matched.
            // A rule with no conditions is therefore valid.
            result.IsValid = result.MatchedConditions.Count == rule.Conditions.Count;
            return result;
        }

        private static bool Meets(object actual, string op, string expected)
        {
            if (!Operators.Contains(op))
            {
                throw new ArgumentException($"Unknown operator {op}");
            }

            // With a null on either side, only "=" and "<>" can hold, and an empty expected value
            // counts as null. For example, with actual null and expected "", "=" is true and "<>"
            // is false. With actual "x" and expected null, "=" is false and "<>" is true. Every
            // other operator gives false.
            if (actual == null || expected == null)
            {
                return op == "=" ? actual == null && string.IsNullOrEmpty(expected) : op == "<>" && (actual == null) != string.IsNullOrEmpty(expected);
            }

            // Invariant culture keeps the text form stable, so a boolean reads "True", which
            // equals the option value "True" ignoring case.
            var text = Convert.ToString(actual, CultureInfo.InvariantCulture);
            if (op == "LIKE")
            {
                // Regex.Escape leaves % and _ untouched, so they become the wildcards .* and . and
                // the pattern is anchored to the whole text. For example, "ar%" matches
                // "Argentina" ignoring case, and "A_" matches "Ab" but not "Abc".
                var pattern = "^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);
            }

            int comparison;
            // Dates compare as dates, numbers as decimals, and everything else as ordinal text
            // ignoring case. So "10" > "9" holds numerically, though as text "10" sorts before
            // "9".
            if (actual is DateTime date && DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expectedDate))
            {
                comparison = date.CompareTo(expectedDate);
            }
            else if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var number) && decimal.TryParse(expected, NumberStyles.Any, CultureInfo.InvariantCulture, out var expectedNumber))
            {
                comparison = number.CompareTo(expectedNumber);
            }
            else
            {
                comparison = string.Compare(text, expected, StringComparison.OrdinalIgnoreCase);
            }

            // Only ">=" is left for the default, because the operator was checked above and LIKE
            // has already returned.
            return op switch
            {
                "=" => comparison == 0,
                "<>" => comparison != 0,
                "<" => comparison < 0,
                ">" => comparison > 0,
                "<=" => comparison <= 0,
                _ => comparison >= 0
            };
        }
    }
}
