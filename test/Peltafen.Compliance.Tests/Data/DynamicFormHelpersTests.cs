/*
 * Exercises the dynamic form helpers against one stored Person form configuration with five
 * controls. The helpers merge a data model into new or stored answers, load answers sent as JSON
 * or form-encoded text, build a view formatted in the user's culture, resolve select options from
 * the control itself or from the tenant's descriptive entries, and mark a form as in use. The
 * constructor seeds the configuration and a Bank descriptive, and keeps the configuration id that
 * merged data must point to. Each merge runs inside a unit of work that the test begins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Localization;
using Abp.Runtime.Session;
using Abp.UI;
using Newtonsoft.Json;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.Errors;
using Xunit;

namespace Peltafen.Compliance.Tests.Data
{
    public class DynamicFormHelpersTests : ComplianceTestBase
    {
        /// <summary>
        /// Resolved after the static container forwarding below, so it is created once the
        /// forwarded services are in place.
        /// </summary>
        private readonly DynamicFormHelpers _helpers;
        /// <summary>
        /// Tenant of the test session; every seeded row and every helper call uses it.
        /// </summary>
        private readonly int _tenantId;
        /// <summary>
        /// Id of the seeded Person configuration, which merged and loaded data are checked against.
        /// </summary>
        private readonly long _configId;

        public DynamicFormHelpersTests()
        {
            // Makes the listed repository and unit of work manager of the test container reachable
            // through the static container; this is done before the helpers are resolved.
            StaticContainer.Forward(LocalIocManager, typeof(IRepository<DynamicFormConfig, long>), typeof(IUnitOfWorkManager));
            _helpers = Resolve<DynamicFormHelpers>();
            _tenantId = AbpSession.TenantId.Value;
            // Seeds the rows in one database context and returns the new configuration's id.
            _configId = UsingDbContext(context =>
            {
                // The only Bank descriptive of the tenant, code B1; control c4 takes its options
                // from it through OptionsName Bank.
                context.Descriptives.Add(new Descriptive { TenantId = _tenantId, PartitionKey = "Bank", Code = "B1", Name = "Banco Uno", IsActive = true });
                // c1 is read-only and mapped to Name, c2 is a number with no mapping, c3 is a
                // select with its own options, c4 is a select with external options, and c5 is
                // plain and mapped to City.
                var config = context.DynamicFormConfigs.Add(new DynamicFormConfig
                {
                    TenantId = _tenantId,
                    EntityName = "Person",
                    Version = 1,
                    IsActive = true,
                    Controls = new List<DynFormControl>
                    {
                        new DynFormControl { ID = "c1", Name = "Name", MappingModelProperty = "Name", ReadOnly = new DynFormControlState { IsActive = true } },
                        new DynFormControl { ID = "c2", Name = "Income", DisplayType = DynFormDisplayType.Number, DataType = DynFormValueType.Number },
                        new DynFormControl { ID = "c3", Name = "Color", DisplayType = DynFormDisplayType.Select, MappingModelProperty = "Color", Options = { new DynFormControlOption { ID = "R", Name = "Rojo" }, new DynFormControlOption { ID = "V", Name = "Verde" } } },
                        new DynFormControl { ID = "c4", Name = "Bank", DisplayType = DynFormDisplayType.Select, MappingModelProperty = "Bank", UseExternalOptions = true, OptionsName = "Bank" },
                        new DynFormControl { ID = "c5", Name = "City", MappingModelProperty = "City" }
                    }
                }).Entity;
                // Saving sets the generated Id that is read on the next line.
                context.SaveChanges();
                return config.Id;
            });
        }

        [Fact]
        public async Task Form_data_is_merged_from_a_model_and_shown_in_the_users_culture()
        {
            // The Spanish (Argentina) language makes the view use a decimal comma.
            await Resolve<ISettingManager>().ChangeSettingForUserAsync(AbpSession.ToUserIdentifier(), LocalizationSettingNames.DefaultLanguage, "es-AR");
            using var uow = Resolve<IUnitOfWorkManager>().Begin();

            // With no stored data the merge starts from the configuration, so mapped controls take
            // the model's values; Bank is an IOptionValue and is expected to become the selection
            // B1, with the B1 descriptive as its only option.
            var data = _helpers.MergeDynamicFormData(_tenantId, "Person", null, new DataModel { ["Name"] = "Ana", ["Color"] = "V", ["Bank"] = new BankValue() });
            var bank = data.Data.Single(c => c.DynFormControlID == "c4");
            // c2 maps to no model property, so its answer is added by hand as invariant text
            // 1234.5.
            data.Data.Add(new DynFormDataControl { DynFormControlID = "c2", Value = "1234.5" });
            // The view is built from the serialized JSON, the same form the stored data takes.
            var view = await _helpers.CreateViewAsync(_tenantId, "Person", JsonConvert.SerializeObject(data));

            Assert.Equal(_configId, data.FormID);
            Assert.Equal(new[] { "B1" }, bank.Selected);
            Assert.Equal("Banco Uno", Assert.Single(bank.Options).Name);
            // There is one view with one section, and its fields come in control order: 1234.5
            // shows as 1234,5 under es-AR, the selects show their selected ids, and c5 is null
            // because the model has no City.
            Assert.Equal(new[] { "Ana", "1234,5", "V", "B1", null }, view.Single().DynamicFormSectionViews.Single().DynamicFormFieldViews.Select(v => v.Value));
            // Color's options come from the control itself, by name and in declared order.
            Assert.Equal(new[] { "Rojo", "Verde" }, _helpers.GetOptions(_tenantId, "Person", "Color").Select(o => o.Name));
        }

        [Fact]
        public void A_merge_takes_the_models_value_for_a_read_only_control_and_keeps_the_stored_answer_of_another()
        {
            // Stored JSON answers: c1 holds an old value, and c5 holds an answer the user gave.
            var stored = JsonConvert.SerializeObject(new DynFormData
            {
                FormID = _configId,
                Data = { new DynFormDataControl { DynFormControlID = "c1", Value = "Old" }, new DynFormDataControl { DynFormControlID = "c5", Value = "Stored" } }
            });
            using var uow = Resolve<IUnitOfWorkManager>().Begin();

            // The model supplies both Name and City, but only the read-only c1 takes the model's
            // value, while c5 keeps its stored answer.
            var data = _helpers.MergeDynamicFormData(_tenantId, "Person", stored, new DataModel { ["Name"] = "Ana", ["City"] = "New" });

            Assert.Equal("Ana", data.Data.Single(c => c.DynFormControlID == "c1").Value);
            Assert.Equal("Stored", data.Data.Single(c => c.DynFormControlID == "c5").Value);
        }

        [Fact]
        public void Form_encoded_data_is_merged_and_a_selection_the_model_no_longer_makes_is_dropped()
        {
            // The value a=b contains an equals sign, which must survive decoding of the
            // form-encoded payload.
            var answers = new[] { new DynFormDataControl { DynFormControlID = "c3", Selected = { "R" } }, new DynFormDataControl { DynFormControlID = "c5", Value = "a=b" } };
            // FormID is a plain field and Data is an escaped JSON array; escaping keeps the = and
            // & characters inside the JSON from splitting the fields.
            var stored = $"FormID={_configId}&Data={System.Uri.EscapeDataString(JsonConvert.SerializeObject(answers))}";
            using var uow = Resolve<IUnitOfWorkManager>().Begin();

            var data = _helpers.MergeDynamicFormData(_tenantId, "Person", stored, new DataModel { ["Color"] = "V" });

            Assert.Equal("a=b", data.Data.Single(c => c.DynFormControlID == "c5").Value);
            // The model now gives V, so the stored selection R is replaced instead of kept.
            Assert.Equal(new[] { "V" }, data.Data.Single(c => c.DynFormControlID == "c3").Selected);
        }

        [Fact]
        public async Task Data_of_another_form_and_an_unknown_form_are_refused_and_a_used_form_is_marked_in_use()
        {
            // Form 999 is not the Person configuration, so the data is expected to raise a user
            // friendly exception.
            await Assert.ThrowsAsync<UserFriendlyException>(() => _helpers.LoadDynamicFormDataAsync(_tenantId, "Person", "{\"FormID\":999,\"Data\":[]}"));
            // An entity name with no form configuration is expected to raise a
            // ValidationException.
            await Assert.ThrowsAsync<ValidationException>(() => _helpers.SetInUseAsync(_tenantId, "Domicilio"));

            await _helpers.SetInUseAsync(_tenantId, "Person");

            // InUse is read back from the database, which shows the flag was saved.
            Assert.True(UsingDbContext(context => context.DynamicFormConfigs.Single(c => c.Id == _configId).InUse));
        }

        /// <summary>
        /// A model value that reports its option id through IOptionValue; the merge turns it into
        /// the selection B1.
        /// </summary>
        private class BankValue : IOptionValue
        {
            public string GetOptionValue() => "B1";
        }
    }
}
