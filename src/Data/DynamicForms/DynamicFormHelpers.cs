/*
 * Reads dynamic form configurations for a tenant, builds view and data objects from serialized
 * form data, and turns form controls into query columns whose SQL json_value expressions read each
 * control's value out of a serialized form-data column. Repository reads switch the unit of work
 * to the given tenant only inside a using block. The overloads taking a tenant and entity name
 * load the configuration with GetConfiguration and hand it to the overload that takes a
 * configuration. MergeDynamicFormData joins incoming serialized data with values from a model and
 * with segment defaults, then drops entries that end up empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Abp;
using Abp.Domain.Services;
using Abp.MultiTenancy;
using Abp.UI;
using Abp.Zero.Configuration;
using Newtonsoft.Json;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Core;
using Peltafen.Compliance.Data.DynamicForms.Configuration;
using Peltafen.Compliance.Data.Fetches;
using Peltafen.Compliance.Data.InfoServices;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.Data.Segments;
using Peltafen.Compliance.Errors;

namespace Peltafen.Compliance.Data.DynamicForms
{
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public partial class DynamicFormHelpers : DomainService, IDynamicFormHelpers
    {

        /// <summary>
        /// Returns the first configuration with this entity name, whatever its version, InUse or
        /// IsActive flags.
        /// </summary>
        public DynamicFormConfigDto GetConfiguration(int tenantId, string entityName)
        {
            DynamicFormConfig config;
            // The tenant override lasts only for the query inside the block; mapping happens after
            // the previous tenant is restored.
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                config = _dynamicFormConfigRepository.FirstOrDefault(x => x.EntityName == entityName);
            }
            return Mapper.Map<DynamicFormConfigDto>(config);
        }

        /// <summary>
        /// Unlike the overload without a version, this returns null itself when no row has the
        /// entity name and version.
        /// </summary>
        public DynamicFormConfigDto GetConfiguration(int tenantId, string entityName, int version)
        {
            DynamicFormConfig config;
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                config = _dynamicFormConfigRepository.FirstOrDefault(x => x.EntityName == entityName && x.Version == version);
            }
            return config == null ? null : Mapper.Map<DynamicFormConfigDto>(config);
        }

        public async Task<DynamicFormConfigDto[]> GetConfigurationsAsync(int tenantId, string entityName)
        {
            DynamicFormConfig[] configs;
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // Only configurations that are both InUse and IsActive are returned.
                configs = (await _dynamicFormConfigRepository.GetAllListAsync(x => x.EntityName == entityName && x.InUse && x.IsActive)).ToArray();
            }

            return Mapper.Map<DynamicFormConfigDto[]>(configs);
        }

        public DynamicFormConfigDto[] GetConfigurations(int tenantId, string entityName)
        {
            DynamicFormConfig[] configs;
            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                configs = _dynamicFormConfigRepository.GetAllList(x => x.EntityName == entityName && x.InUse && x.IsActive).ToArray();
            }

            return Mapper.Map<DynamicFormConfigDto[]>(configs);
        }

        public DynamicFormConfigDto[] GetConfigurations(int tenantId)
        {
            DynamicFormConfig[] configs;

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                // No filter: every configuration of the tenant, active or not, in use or not.
                configs = _dynamicFormConfigRepository.GetAllList().ToArray();
            }

            return Mapper.Map<DynamicFormConfigDto[]>(configs);
        }

        public async Task<DynamicFormConfigDto[]> GetConfigurationsAsync(int tenantId)
        {
            DynamicFormConfig[] configs;

            using (CurrentUnitOfWork.SetTenantId(tenantId))
            {
                configs = (await _dynamicFormConfigRepository.GetAllListAsync()).ToArray();
            }

            return Mapper.Map<DynamicFormConfigDto[]>(configs);
        }

        /// <summary>
        /// The configuration comes from the dynamic form configuration services rather than the
        /// repository, and LoadDynamicFormDataAsync fetches it again. Blank data gives an empty
        /// form tied to the configuration's ID.
        /// </summary>
        public async Task<FormView> CreateViewAsync(int tenantId, string entityName, string serializedData)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            DynamicFormConfig config = await dynamicFormConfigServices.GetConfigAsync();
            var configDto = Mapper.Map<DynamicFormConfigDto>(config);

            DynFormData data = !string.IsNullOrWhiteSpace(serializedData) ? await LoadDynamicFormDataAsync(tenantId, entityName, serializedData) : new DynFormData { FormID = configDto.ID };

            var view = new FormView();
            Culture culture = CurrentUserCulture(tenantId);
            NumberFormatInfo cultureNumberFormat = culture.GetNumberFormatInfo();
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;

            // Each top-level control is paired with the first data entry whose DynFormControlID
            // equals the control's ID; controls with no such entry get null Data and so a null
            // Value.
            foreach (var control in configDto.Controls.Select(x => new { Control = x, Data = data.Data.Where(d => d.DynFormControlID == x.ID).FirstOrDefault() })
                                                      .Select(x => new FormViewControl { Config = x.Control, Data = x.Data }))
            {
                // Controls with options take the raw stored value; all others have it formatted by
                // display type using the user's culture name and the invariant culture name.
                control.Value = control.Config.HasOptions() ? control.Data?.GetValue() : control.Data?.GetValue(control.Config.DisplayType, culture.Name, invariantCulture.Name);

                view.Add(control);
            }

            return view;
        }

        public async Task<DynFormData> LoadDynamicFormDataAsync(int tenantId, string entityName, string serializedData)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            DynamicFormConfig config = await dynamicFormConfigServices.GetConfigAsync();
            var configDto = Mapper.Map<DynamicFormConfigDto>(config);

            // Blank data yields a new empty form for the configuration; otherwise a null result
            // from Deserialize.FormData is turned into a user-facing error naming the entity.
            DynFormData data = !string.IsNullOrWhiteSpace(serializedData) ? Deserialize.FormData(configDto, serializedData) : new DynFormData { FormID = configDto.ID };

            if (data == null)
                throw new UserFriendlyException($"{Texts.Forms.AccessInvalidFormMessage}: ID \"{entityName}\"");

            return data;
        }

        public void AddControlsAsColumns(DynamicFormConfigDto configuration, DatabaseObject databaseObject, Segment segment, string dynamicFormDataColumnName = "SerializedDynFormData", bool useControlLabelAsColumnAlias = false)
        {
            // The same fixed column and repository IDs are used by the DataSet overload, so the
            // columns both build share one repository ID.
            var dynamicFormRepositoryColumnColumnId = "FE4A7CAB-1DFA-43EF-AB9F-420FE4C72DEA";
            var dynamicFormRepositoryColumnRepositoryId = "E3B41901-9B67-4A80-8376-2270D1F12299";

            // The '#' characters are trimmed from both ends for the column's name only; the SQL
            // expression below uses dynamicFormDataColumnName as passed.
            var rpCol = new RepositoryColumn(dynamicFormRepositoryColumnColumnId, dynamicFormRepositoryColumnRepositoryId, dynamicFormDataColumnName.Trim('#'));

            #region Get distinct System.Guid from ControlName values of controls in configuration

            // Returns a new GUID when neither the segment's field nor any of its child fields
            // already holds this control name, and null when one does.
            System.Guid? getDistinctControlName(string controlName, int segmentId)
            {
                bool _getDistinctControlName_checkExisting(Field fld)
                {
                    try
                    {
                        // A field's clause value is compared when it has a clause, otherwise its
                        // own value, after stripping single quotes from both ends; any exception
                        // during the comparison counts as no match.
                        return fld.HasClause ? fld.Clause.Value.Trim('\'') == controlName : fld.Value.Trim('\'') == controlName;
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }

                if (!_getDistinctControlName_checkExisting(databaseObject[segmentId])
                    && !databaseObject[segmentId].Children.Any(x => _getDistinctControlName_checkExisting(x))) {

                    string cn = controlName;
                    string opt = null;

                    if (controlName.Contains(CONSTANTS.DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR))
                    {
                        string[] cons = controlName.Split(CONSTANTS.DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR, System.StringSplitOptions.None);
                        cn = cons[0];
                        opt = cons[1];
                    }

                    return System.Guid.NewGuid();
                }

                return null;
            }
            
            #endregion

            // Image and Table controls are skipped because they get no column.
            foreach (var control in configuration.Controls.Where(x => x.DisplayType != DynFormDisplayType.Image && x.DisplayType != DynFormDisplayType.Table))
            {
                var col = new RepositoryColumn(System.Guid.NewGuid(), dynamicFormRepositoryColumnRepositoryId, control.Name);

                // Controls without an options name read their value with json_value from the
                // segment table's data column, keyed first on the control's ID and then on its
                // display type's GetValue(), with null replaced by an empty string and cast to
                // decimal for number controls, varchar otherwise. Named options are resolved
                // synchronously, since this method is not async.
                var mapping = string.IsNullOrWhiteSpace(control.OptionsName) ?
                    new ColumnMapping
                    {
                        Column = col,
                        Expression = $"cast(IsNull(json_value([{segment.TableName}].[{dynamicFormDataColumnName}], '$.[\\'{control.ID}\\'].[\\'{control.DisplayType.GetValue()}\\']'), '') as {(control.DataType == DynFormValueType.Number ? "decimal" : "varchar")}(max))"
                    } :
                    GetControlOptionAsync(control.OptionsName, segment.TableName, dynamicFormDataColumnName).GetAwaiter().GetResult();

                // Every control mapping points at the shared data column's ID and carries the
                // control name as its static value.
                mapping.ColumnId = rpCol.ID;
                mapping.StaticValue = col.Name;
                mapping.ExpressionSegmentClause = new SegmentClause(
                            segmentId: segment.ID,
                            tableName: segment.TableName,
                            isPrimaryKeyId: false,
                            controlName: control.Name,
                            controlId: control.ID);

                var repositoryColumnId = getDistinctControlName(col.DynFormControl == null ? col.StaticValue : col.DynFormControl.MappingExpression, segment.ID);
                // A clause is added only when the helper found no field of the segment already
                // holding the name, using the mapping's expression, the control name and operator
                // ID 4.
                if (repositoryColumnId.HasValue)
                {
                    databaseObject[segment.ID].Clauses.Add(new Clause(mapping.Expression, mapping.StaticValue, new Operator { ID = 4 }));
                }
            }

            // Both collections are marked stale after the loop, even when no clause was added.
            databaseObject[segment.ID].Clauses.Stale = true;
            databaseObject[segment.ID].Children.Stale = true;
        }

        public void AddControlsAsColumns(
            int tenantId,
            string entityName,
            DatabaseObject databaseObject,
            Segment segment,
            string dynamicFormDataColumnName = "SerializedDynFormData",
            bool useControlLabelAsColumnAlias = false)
        {
            // GetConfiguration picks the first configuration for the entity regardless of version
            // or active state.
            var configDto = GetConfiguration(tenantId, entityName);
            AddControlsAsColumns(configDto, databaseObject, segment, dynamicFormDataColumnName, useControlLabelAsColumnAlias);
        }

        public void AddControlsAsColumns(
            DynamicFormConfigDto configuration, 
            DataSet dataSet, 
            bool notForRiskMatrixConcept = false, 
            bool notForRuleBuilding = false)
        {
            var dynamicFormRepositoryColumnColumnId = "FE4A7CAB-1DFA-43EF-AB9F-420FE4C72DEA";
            var dynamicFormRepositoryColumnRepositoryId = "E3B41901-9B67-4A80-8376-2270D1F12299";
            var dynamicFormRepositoryColumn = new RepositoryColumn(dynamicFormRepositoryColumnColumnId, dynamicFormRepositoryColumnRepositoryId, CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN);
            // The shared view column is added to the select and appended to the sort order, and
            // its ID is stored in ExtendedProperties under the same constant name.
            dataSet.SelectClause.Columns.Add(dynamicFormRepositoryColumn);
            dataSet.SelectClause.SortOrder = dataSet.SelectClause.SortOrder.Add(CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN);
            dataSet.ExtendedProperties[CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN] = dynamicFormRepositoryColumn.ID;

            bool _checkOptionsList(DynFormControl control) => !control.UseExternalOptions && !control.Options.IsNullOrEmpty();

            // A control qualifies when it is an input and not host-only, and also either matches
            // an enabled flag (NotForRuleBuilding with notForRuleBuilding, or
            // NotForRiskMatrixConcept with notForRiskMatrixConcept) or has external or empty
            // options, or has at least one option not flagged NotForRuleBuilding. For example,
            // with both flags off, a control whose own options are all flagged NotForRuleBuilding
            // is left out.
            foreach (var control in configuration.Controls.Where(control =>
                control.IsInputControl && !control.IsHostOnly
                    && (((notForRuleBuilding && control.NotForRuleBuilding) || (notForRiskMatrixConcept && control.NotForRiskMatrixConcept))
                        || (_checkOptionsList(control) ? control.Options.Any(option => !option.NotForRuleBuilding) : true))))
            {
                if (control.IsOptionsList)
                {
                    // Option lists get one decimal column per option, named control name,
                    // separator, option name, reading the JSON path keyed on control ID then
                    // option ID; flagged options are skipped only when notForRuleBuilding is set.
                    foreach (var cd in control.Options.Where(x => notForRuleBuilding ? !x.NotForRuleBuilding : true))
                        dataSet.SelectClause.Columns.Add(new RepositoryColumn(System.Guid.NewGuid(), dynamicFormRepositoryColumnRepositoryId, $"{control.Name}{CONSTANTS.DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR}{cd.Name}", $"cast(IsNull(json_value([{CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN}], '$.[\\'{control.ID}\\'].[\\'{cd.ID}\\']'), '') as decimal)", false));
                }
                else
                    dataSet.SelectClause.Columns.Add(new RepositoryColumn(System.Guid.NewGuid(), dynamicFormRepositoryColumnRepositoryId, control.Name, $"cast(IsNull(json_value([{CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN}], '$.[\\'{control.ID}\\'].[\\'{control.DisplayType.GetValue()}\\']'), '') as {(control.DataType == DynFormValueType.Number ? "decimal" : "varchar")}(max))", false));

                // When notForRiskMatrixConcept is set, a flagged control is both added above and
                // listed in ExcludeColumns, with the fixed column ID and an uncast json_value
                // expression.
                if (notForRiskMatrixConcept && control.NotForRiskMatrixConcept)
                {
                    var excludeColumn = new RepositoryColumn(dynamicFormRepositoryColumnColumnId, dynamicFormRepositoryColumnRepositoryId, control.Name, $"json_value([{CONSTANTS.DYNAMIC_FORM_VIEW_COLUMN}], '$.[\\'{control.ID}\\'].[\\'{control.DisplayType.GetValue()}\\']')");
                    dataSet.SelectClause.ExcludeColumns.Add(excludeColumn);
                }
            }
        }

        public void AddControlsAsColumns(
            int tenantId,
            string entityName,
            DataSet dataSet,
            bool notForRiskMatrixConcept = false,
            bool notForRuleBuilding = false)
        {
            var configDto = GetConfiguration(tenantId, entityName);
            AddControlsAsColumns(configDto, dataSet, notForRiskMatrixConcept, notForRuleBuilding);
        }

        public void AddControlsAsColumns(DynamicFormConfigDto configuration, Repository repository)
        {

            bool _checkOptionsList(DynFormControl control) => !control.UseExternalOptions && !control.Options.IsNullOrEmpty();

            // Stricter than the DataSet overload: any control flagged NotForRuleBuilding is left
            // out, and option lists keep only options not flagged.
            foreach (var control in configuration.Controls.Where(control =>
                control.IsInputControl && !control.NotForRuleBuilding && !control.IsHostOnly
                    && (_checkOptionsList(control) ? control.Options.Any(option => !option.NotForRuleBuilding) : true)))
            {
                if (control.IsOptionsList)
                {
                    foreach (var cd in control.Options.Where(option => !option.NotForRuleBuilding))
                        repository.Columns.Add(new RepositoryColumn(System.Guid.NewGuid(), repository.ID, $"{control.Name}{CONSTANTS.DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR}{cd.Name}", true, isApplyTransform: false));
                }
                else
                    repository.Columns.Add(new RepositoryColumn(System.Guid.NewGuid(), repository.ID, $"{control.Name}", true, isApplyTransform: false));
            }

            // The column list is rebuilt without duplicates, as defined by RepositoryColumn's
            // equality, so repeated calls leave it unchanged.
            repository.Columns = new RepositoryColumns(repository.Columns.Distinct());
        }

        public void AddControlsAsColumns(int tenantId, string entityName, Repository repository)
        {
            var configDto = GetConfiguration(tenantId, entityName);
            AddControlsAsColumns(configDto, repository);
        }

        public NameValue[] GetOptions(int tenantId, string entityName, string controlName)
        {
            List<DynFormControl> controls = FlatControls(tenantId, entityName);
            // Takes the first flattened control with this name, including grid cells, and maps its
            // options to name and ID pairs; returns null when no control has the name.
            return controls?.Where(x => x.Name == controlName).FirstOrDefault()?.Options.Select(x => new NameValue(x.Name, x.ID)).ToArray();
        }

        /// <summary>
        /// Gets flattened collection of configuration controls, which includes the controls that lay out grids.
        /// </summary>
        public List<DynFormControl> FlatControls(int tenantId, string entityName)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            var config = dynamicFormConfigServices.GetConfig();

            // Top-level input controls come first, then grid cells in row order; a grid with 2
            // rows and 3 columns adds 6 controls.
            var controls = new List<DynFormControl>(config.Controls.Where(x => x.ControlType == DynFormControlType.Input));

            foreach (var control in config.Controls.Where(x => x.ControlType == DynFormControlType.Grid))
            {
                var columns = control.GetGirdColumns();
                // First() requires every grid row to have a cell for every column and throws
                // otherwise.
                controls.AddRange(control.GridItems.SelectMany(r => columns.Select(c => new DynFormControl(r.Cells.Where(rc => rc.ColumnId == c.ID).First()))));
            }
            return controls;
        }

        /// <summary>
        /// Gets flattened collection of configuration controls, which includes the controls that lay out grids.
        /// </summary>
        public async Task<List<DynFormControl>> FlatControlsAsync(int tenantId, string entityName)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            // Same as FlatControls, but the configuration is awaited.
            var config = await dynamicFormConfigServices.GetConfigAsync();

            var controls = new List<DynFormControl>(config.Controls.Where(x => x.ControlType == DynFormControlType.Input));

            foreach (var control in config.Controls.Where(x => x.ControlType == DynFormControlType.Grid))
            {
                var columns = control.GetGirdColumns();
                controls.AddRange(control.GridItems.SelectMany(r => columns.Select(c => new DynFormControl(r.Cells.Where(rc => rc.ColumnId == c.ID).First()))));
            }
            return controls;
        }

        /// <summary>
        /// Finds a control in a configuration via its name.
        /// </summary>
        public DynFormControl FindControl(DynamicFormConfigDto configuration, string controlName)
        {
            // Top-level controls of any type are searched first; grids are searched only if none
            // matches, stopping at the first grid that holds the name, and null is returned when
            // none does.
            var control = configuration.Controls.Where(x => x.Name == controlName).FirstOrDefault();
            if (control == null)
            {
                foreach (var gridControl in configuration.Controls.Where(x => x.ControlType == DynFormControlType.Grid))
                {
                    var columns = gridControl.GetGirdColumns();
                    control = gridControl.GridItems.SelectMany(r => columns.Select(c => new DynFormControl(r.Cells.Where(rc => rc.ColumnId == c.ID).First()))).Where(x => x.Name == controlName).FirstOrDefault();
                    if (control != null) break;
                }
            }

            return control;
        }

        /// <summary>
        /// Loads user supplied data into the configuration structure.
        /// </summary>
        public DynFormData MergeDynamicFormData(DynamicFormConfigDto config, string currentData, IDataModel model)
        {
            // Data starting with '{' is read as JSON; otherwise it is treated as a form-encoded
            // string of key=value pairs joined by '&', each pair a member of the data and the
            // JSON of its value (FormID=1&Data=[...]), cut at its first '=', which it must contain.
            DynFormData data = !string.IsNullOrWhiteSpace(currentData) ?
                (
                    currentData.First() == '{' ?
                        JsonConvert.DeserializeObject<DynFormData>(currentData) :
                        JsonConvert.DeserializeObject<DynFormData>(new Newtonsoft.Json.Linq.JObject(currentData.Split('&').Select(x => System.Net.WebUtility.UrlDecode(x)).Select(x => x.Split('=', 2)).Select(x => new Newtonsoft.Json.Linq.JProperty(x[0], Newtonsoft.Json.Linq.JToken.Parse(x[1])))).ToString())
                ) :
                new DynFormData { FormID = config.ID };

            // Each input control that is not host-only gets a fresh data entry carrying the
            // configuration's ReadOnly, Visible and IsHostOnly settings.
            foreach (var control in config.Controls.Where(x => x.IsInputControl && !x.IsHostOnly))
            {
                var cd = new DynFormDataControl
                {
                    DynFormControlID = control.ID,
                    ReadOnly = control.ReadOnly,
                    Visible = control.Visible,
                    IsHostOnly = control.IsHostOnly
                };

                if (model != null)
                {
                    // The model value is read by the control's mapping property. External options
                    // take values from an IOptionValue or a sequence of them, built-in options
                    // select the option whose ID equals the value's text (value 3 selects ID "3"),
                    // and other controls store the value's text.
                    var value = model.GetValue(control.MappingModelProperty);
                    if (value != null)
                    {
                        if (control.IsOptionsList)
                        {
                            if (control.UseExternalOptions)
                            {
                                if (value is IEnumerable<IOptionValue>)
                                    ((IEnumerable<IOptionValue>)value).ForEach(optionIndicator => cd.Selected.Add(optionIndicator.GetOptionValue()));
                                else if (value is IOptionValue)
                                    cd.Selected.Add(((IOptionValue)value).GetOptionValue());
                            }
                            else
                            {
                                var option = control.Options.Where(x => x.ID == value.ToString()).FirstOrDefault();
                                if (option != null)
                                {
                                    cd.Selected.Add(option.ID);
                                }
                            }
                        }
                        else
                            cd.Value = value.ToString();

                    }
                }

                // A segment default is applied after the model value and so replaces it; a default
                // value that is not an integer is ignored.
                if (control.DefaultValueType?.ValueTypeId == DynFormDefaultValueType.Segment)
                {
                    int segmentId;

                    if (int.TryParse(control.DefaultValueType?.Value, out segmentId))
                    {
                        var segment = ComplianceQueryManager.Instance.SegmentRepository.Fetch(new FetchClause(-1, segmentId));
                        cd.Value = segment.Segment1;
                    }
                }

                // When the data already has an entry for this control, it is harmonized twice with
                // the new entry. The second pass leaves out the Value field when neither entry is
                // read-only, or when neither is visible.
                var existing = data.Data.Where(x => x.DynFormControlID == cd.DynFormControlID).FirstOrDefault();
                if (existing != null)
                {
                    existing.Harmonize(cd);
                    string[] excludes = ((!existing.ReadOnly.IsActive && !cd.ReadOnly.IsActive) || (!existing.Visible.IsActive && !cd.Visible.IsActive)) ?
                        new[] { CONSTANTS.DYNAMIC_FORM_VALUE_TYPE_NAMES.Value } :
                        new string[0];

                    existing.Harmonize(cd, true, excludes);
                    // The selections end up equal to the new entry's: existing [a,b] and new [b,c]
                    // give [b] after removal and then [b,c]. With no model, the new entry has
                    // none, so existing selections are cleared.
                    var optionsToDelete = existing.Selected.Where(x => !cd.Selected.Contains(x)).ToList();
                    foreach (var option in optionsToDelete)
                        if (existing.Selected.Contains(option))
                            existing.Selected.Remove(option);

                    existing.Selected.AddRange(cd.Selected.Where(x => !existing.Selected.Contains(x)));
                }
                else
                {
                    data.Data.Add(cd);
                    config.CloneOwned();

                    // External options are cloned into the entry, and any selected value missing
                    // from them is added as an option whose ID and Name are both that value.
                    if (control.UseExternalOptions)
                    {
                        var controls = GetOptions(config, control.Name);
                        if (controls != null)
                        {
                            cd.Options = controls.Select(x => x.CloneOwned()).ToList();
                            cd.Selected.ForEach(x =>
                            {
                                if (!cd.Options.Any(o => o.ID == x))
                                    cd.Options.Add(new DynFormControlOption { ID = x, Name = x });
                            });
                        }
                    }
                    else
                        control.Options.ForEach(optionCd =>
                        {
                            var o = cd.Options.Where(x => x.Name == optionCd.Name).FirstOrDefault();
                            if (o == null)
                            {
                                cd.Options.Add(optionCd);
                                o = optionCd;
                            }

                            foreach (var subControl in control.Options.SelectMany(x => x.SubControls))
                            {
                                var subCd = new DynFormDataControl
                                {
                                    DynFormControlID = subControl.ID,
                                    ParentDynFormDataControl = cd,
                                    ParentDynFormDataControlOption = o,
                                    Name = subControl.Name,
                                    DisplayType = subControl.DisplayType,
                                    DynFormControl = subControl,
                                    ReadOnly = subControl.ReadOnly,
                                    Visible = subControl.Visible,
                                    IsHostOnly = subControl.IsHostOnly
                                };

                                var subOptionCd = subCd.Options?.Where(x => x.Name == optionCd.Name).FirstOrDefault();
                                if (subOptionCd == null)
                                {
                                    subCd.Options?.Add(optionCd);
                                    subOptionCd = optionCd;
                                }

                                o.Controls.Add(subCd);
                            }
                        });
                }

                #region Clean up

                // This cleanup runs after every control rather than once at the end, so an entry
                // just added with no value and no children is dropped in the same pass.
                var subControls = config.Controls.SelectMany(x => x.SubControlList());

                // Options with nothing selected lose their sub-controls that have no value and no
                // children.
                foreach (var optionCd in data.Data.SelectMany(x => x.AllOptionsList()).Where(all => !all.Selected.Any()))
                    optionCd.Controls.RemoveAll(x => !x.HasValue() && x.Children.Count == 0);

                // An entry is removed when it has no value and no children, unless a control
                // returned by SubControlList has its ID and is required; entries with no such
                // control are removed whenever they are empty.
                data.Data.RemoveAll(sf =>
                {
                    var control = subControls.Where(sc => sc.ID == sf.DynFormControlID).FirstOrDefault();
                    bool result = !sf.HasValue() && sf.Children.Count() == 0 && !(control != null && control.Required.IsActive);

                    return result;
                });

                #endregion
            }

            return data;
        }

        public DynFormData MergeDynamicFormData(int tenantId, string entityName, string currentData, IDataModel model)
        {
            var config = GetConfiguration(tenantId, entityName);
            return MergeDynamicFormData(config, currentData, model);
        }


        /// <summary>
        /// Marks a DynamicForm.InUse to prevent it from being deleted.
        /// </summary>
        public async Task SetInUseAsync(int tenantId, string entityName)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            var config = await dynamicFormConfigServices.GetConfigAsync();

            // No configuration for the entity is a validation error; one already InUse is left
            // alone, so repeated calls track it only once.
            if (config == null)
                throw new ValidationException(Texts.Forms.AccessInvalidFormMessage);

            if (!config.InUse)
                await dynamicFormConfigServices.TracksInUseAsync();
        }

        public void SetInUse(int tenantId, string entityName)
        {
            var dynamicFormConfigServices = DynamicFormConfiguration.GetDynamicFormConfigurationServices(tenantId, entityName);
            var config = dynamicFormConfigServices.GetConfig();

            // Synchronous twin of SetInUseAsync with the same null and InUse checks.
            if (config == null)
                throw new ValidationException(Texts.Forms.AccessInvalidFormMessage);

            if (!config.InUse)
                dynamicFormConfigServices.TracksInUse();
        }

        public void AddControlsOptions(int tenantId, string entityName, List<RepositoryColumnOptions> repositoryColumnOptions)
        {
            var configDto = GetConfiguration(tenantId, entityName);

            void _AddControlOption(DynFormControl control)
            {
                if (!control.UseExternalOptions && !control.Options.IsNullOrEmpty())
                {
                    var opts = new RepositoryColumnOptions(control.Name, control.Options.Count);
                    foreach (var option in control.Options)
                        opts.Add(option.Name);

                    repositoryColumnOptions.Add(opts);
                }
            }

            // Only input controls not host-only and not flagged NotForRuleBuilding produce
            // options.
            foreach (var control in configDto.Controls.Where(control => control.IsInputControl && !control.NotForRuleBuilding && !control.IsHostOnly))
            {
                if (control.IsOptionsList)
                {
                    // Each unflagged option of an option list becomes its own entry, named control
                    // plus separator plus option, whose two values are the not-selected and
                    // is-selected constants.
                    foreach (var cd in control.Options.Where(option => !option.NotForRuleBuilding))
                    {
                        var opts = new RepositoryColumnOptions($"{control.Name}{CONSTANTS.DYNAMIC_FORM_CONTROL_OPTION_SEPARATOR}{cd.Name}", 2);
                        opts.Add(CONSTANTS.DYNAMIC_FORM_OPTION_NOT_SELECTED);
                        opts.Add(CONSTANTS.DYNAMIC_FORM_OPTION_IS_SELECTED);
                        repositoryColumnOptions.Add(opts);
                    }
                }
                else _AddControlOption(control);
            }
        }
    }
}
