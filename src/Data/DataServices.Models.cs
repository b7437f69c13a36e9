/*
 * Runs raw SQL against the table of one of the context's entity types, found by its CLR type name,
 * to count rows or read them as name/value models. It also expands a row's serialized form data
 * into its values. CountModels and GetModels differ only in the SELECT list and in how the result
 * is read. Both go through Execute, which builds the WHERE clause from the tenant predicate, the
 * soft-delete check and the caller's filters, and binds every value as a command parameter.
 * Form-data filters look inside a JSON column with jsonb functions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Newtonsoft.Json;
using Peltafen.Compliance.Data.DynamicForms;

namespace Peltafen.Compliance.Data
{
    public abstract partial class DataServices
    {
        /// <summary>
        /// The name of the property that holds a row's form data as JSON. GetAssociatedValues reads
        /// this property from a model.
        /// </summary>
        public const string DynamicFormDataProperty = "SerializedDynFormData";

        /// <summary>
        /// An operator is put into the SQL text as is, so only these strings are accepted. Any
        /// other throws ArgumentException before the command runs.
        /// </summary>
        private static readonly string[] Operators = { "=", "<>", "<", ">", "<=", ">=", "LIKE" };

        /// <summary>
        /// Counts the rows of the model (an entity of the context) that meet the filters: (property, operator,
        /// value, form control id); with a control id the value is compared with that control's answer in
        /// the form data the property holds.
        /// </summary>
        public virtual int CountModels(int? tenantId, string modelName, bool doNotAddTenantPredicate, List<(string, string, object, string)> filters)
        {
            var api = GetSqlServerApi(tenantId);
            using (var context = api.DbContext)
            {
                // Convert.ToInt32 turns the scalar into an int, whatever numeric type the provider
                // returns. A count above int.MaxValue throws OverflowException.
                return Execute(context, modelName, "COUNT(*)", tenantId, doNotAddTenantPredicate, filters, (command, entityType) => Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        public virtual IEnumerable<IDataModel> GetModels(int? tenantId, string modelName, bool doNotAddTenantPredicate, List<(string, string, object, string)> filters)
        {
            var api = GetSqlServerApi(tenantId);
            using (var context = api.DbContext)
            {
                // The rows are copied into a list inside read, so nothing depends on the context
                // after the using disposes it.
                return Execute(context, modelName, "t.*", tenantId, doNotAddTenantPredicate, filters, (command, entityType) =>
                {
                    // Maps each column name to its property name. This lets a row use property
                    // names even where a column is named differently. ToDictionary throws if two
                    // properties share a column.
                    var properties = entityType.GetProperties().ToDictionary(p => p.GetColumnName(), p => p.Name);
                    var models = new List<IDataModel>();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var model = new DataModel();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                var column = reader.GetName(i);
                                // A column with no matching property keeps its column name. DBNull
                                // becomes null.
                                model[properties.TryGetValue(column, out var name) ? name : column] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            }

                            models.Add(model);
                        }
                    }

                    return models;
                });
            }
        }

        /// <summary>
        /// Adds the answers of the model's form data to the model, by control name.
        /// </summary>
        public virtual void GetAssociatedValues(IDataModel model)
        {
            // Only a DataModel whose form-data property holds a non-blank string is expanded. Any
            // other model is left as it is.
            if (model is DataModel row && row.GetValue(DynamicFormDataProperty) is string json && !string.IsNullOrWhiteSpace(json))
            {
                foreach (var control in JsonConvert.DeserializeObject<DynFormData>(json).Data)
                {
                    // The key is the control's Name, or its DynFormControlID when the name is
                    // null.
                    row.TryAdd(control.Name ?? control.DynFormControlID, control.GetValue());
                }
            }
        }

        private static T Execute<T>(DbContext context, string modelName, string selection, int? tenantId, bool doNotAddTenantPredicate,
            List<(string, string, object, string)> filters, Func<DbCommand, IEntityType, T> read)
        {
            // Single throws when no entity type, or more than one, has that CLR class name.
            var entityType = context.Model.GetEntityTypes().Single(e => e.ClrType.Name == modelName);
            // The command uses the context's own connection, so it runs under whatever state the
            // context holds.
            var connection = context.Database.GetDbConnection();
            using (var command = connection.CreateCommand())
            {
                var conditions = new List<string>();
                // The tenant predicate is added only when the entity has a TenantId property and
                // the caller has not opted out.
                if (!doNotAddTenantPredicate && entityType.FindProperty("TenantId") != null)
                {
                    // A null tenant gives "IS NULL", which matches host rows. "= NULL" would match
                    // nothing in SQL.
                    conditions.Add($"t.\"{entityType.FindProperty("TenantId").GetColumnName()}\" " + (tenantId.HasValue ? "= @tenantId" : "IS NULL"));
                    AddParameter(command, "@tenantId", (object)tenantId ?? DBNull.Value);
                }

                // Soft-deleted rows are excluded whenever the entity has IsDeleted. This has no
                // opt-out.
                if (entityType.FindProperty("IsDeleted") != null)
                {
                    conditions.Add($"NOT t.\"{entityType.FindProperty("IsDeleted").GetColumnName()}\"");
                }

                // Parameter names carry the filter's position, so the second filter binds @p1 and
                // @c1 and no two filters collide.
                for (var i = 0; i < filters.Count; i++)
                {
                    var (property, op, value, controlId) = filters[i];
                    if (!Operators.Contains(op))
                    {
                        throw new ArgumentException($"Unknown operator {op}");
                    }

                    // A name the entity does not know is used verbatim as a quoted column name.
                    var column = $"t.\"{entityType.FindProperty(property)?.GetColumnName() ?? property}\"";
                    if (controlId == null)
                    {
                        // For example, ("Age", ">=", 18, null) becomes t."Age" >= @p0 with @p0 =
                        // 18. A null value is bound as DBNull, which no comparison matches.
                        conditions.Add($"{column} {op} @p{i}");
                        AddParameter(command, $"@p{i}", value ?? DBNull.Value);
                    }
                    else
                    {
                        // Casts the column to jsonb and looks for an element of its "Data" array
                        // whose DynFormControlID equals @c and whose Value compares true with @p.
                        // ->> yields text, so the comparison is textual: "10" < "9" is true.
                        conditions.Add($"EXISTS (SELECT 1 FROM jsonb_array_elements(CAST({column} AS jsonb) -> 'Data') d WHERE d ->> 'DynFormControlID' = @c{i} AND d ->> 'Value' {op} @p{i})");
                        AddParameter(command, $"@c{i}", controlId);
                        // The value is sent as a string to match the text that ->> extracts.
                        AddParameter(command, $"@p{i}", value?.ToString() ?? (object)DBNull.Value);
                    }
                }

                // With no conditions there is no WHERE clause. The selection is either "COUNT(*)"
                // or "t.*".
                command.CommandText = $"SELECT {selection} FROM \"{entityType.GetTableName()}\" t"
                    + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty);
                // The connection is opened only when it is closed, and then closed again in
                // finally. A connection the context already had open stays open.
                var opened = connection.State != ConnectionState.Open;
                if (opened)
                {
                    connection.Open();
                }

                try
                {
                    return read(command, entityType);
                }
                finally
                {
                    if (opened)
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The parameter is created through the command, so the provider picks its own parameter
        /// type.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
