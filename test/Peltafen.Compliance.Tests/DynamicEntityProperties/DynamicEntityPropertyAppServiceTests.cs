/*
 * Exercises the dynamic-property services against the test database: properties are defined
 * through the property service, attached to the User entity through the entity-property service,
 * then given offered values and per-record values. Each test builds on the ids its earlier calls
 * return, so the order of steps matters: a property must exist before it is attached, and it must
 * be attached before a record value can refer to it. The constructor empties the property tables
 * so that counts and Single lookups see only what the test adds. AddPropertyAsync is the shared
 * way to create a property and get its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.DynamicEntityProperties;
using Peltafen.Compliance.DynamicEntityProperties.Dto;
using Peltafen.Compliance.DynamicEntityPropertyValues.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.DynamicEntityProperties
{
    public class DynamicEntityPropertyAppServiceTests : ComplianceTestBase
    {
        /// <summary>
        /// The full CLR name of User, which is the only entity the definitions service is expected
        /// to report, so every attachment in these tests uses it.
        /// </summary>
        private static readonly string UserEntity = typeof(User).FullName;

        public DynamicEntityPropertyAppServiceTests()
        {
            // These tests count their own properties: the seeded Code of the identification types is set aside.
            UsingDbContext(c => c.DynamicEntityProperties.ExecuteDelete() + c.DynamicProperties.ExecuteDelete());
        }

        [Fact]
        public void The_definitions_list_the_input_types_and_the_entities()
        {
            var service = Resolve<IDynamicEntityPropertyDefinitionAppService>();

            // Assert.Equal compares the sequences element by element, so the order of the input
            // type names is checked as well as their content.
            Assert.Equal(new[] { "SINGLE_LINE_STRING", "CHECKBOX", "COMBOBOX" }, service.GetAllAllowedInputTypeNames());
            Assert.Equal(new[] { UserEntity }, service.GetAllEntities());
        }

        [Fact]
        public async Task Properties_are_attached_to_an_entity_listed_updated_and_deleted()
        {
            var countryId = await AddPropertyAsync("Country", "COMBOBOX");
            var nickId = await AddPropertyAsync("Nick", "SINGLE_LINE_STRING");
            var service = Resolve<IDynamicEntityPropertyAppService>();

            await service.Add(new DynamicEntityPropertyDto { EntityFullName = UserEntity, DynamicPropertyId = countryId });
            // The same property is attached to User a second time; the test expects both rows to
            // be kept, so a repeated attachment is not refused.
            await service.Add(new DynamicEntityPropertyDto { EntityFullName = UserEntity, DynamicPropertyId = countryId });
            var ofUser = (await service.GetAllPropertiesOfAnEntity(new DynamicEntityPropertyGetAllInput { EntityFullName = UserEntity })).Items;
            // The second attachment is read before it is updated, so its property id can be
            // compared with the one it has afterwards.
            var beforeUpdate = await service.Get(ofUser[1].Id);
            await service.Update(new DynamicEntityPropertyDto { Id = ofUser[1].Id, EntityFullName = UserEntity, DynamicPropertyId = nickId });
            // The entity list is taken while both attachments still exist.
            var entities = (await service.GetAllEntitiesHasDynamicProperty()).Items;
            // Deleting the first attachment leaves only the updated one, which is why GetAll is
            // expected to return a single row pointing to Nick.
            await service.Delete(ofUser[0].Id);

            Assert.Equal(2, ofUser.Count);
            Assert.Equal(countryId, beforeUpdate.DynamicPropertyId);
            Assert.Equal(nickId, (await service.Get(ofUser[1].Id)).DynamicPropertyId);
            // ClrTypeName carries the short type name, while EntityFullName carries the full one.
            Assert.All(entities, e => Assert.Equal("User", e.ClrTypeName));
            Assert.Equal(nickId, Assert.Single((await service.GetAll()).Items).DynamicPropertyId);
            Assert.Empty((await service.GetAllPropertiesOfAnEntity(new DynamicEntityPropertyGetAllInput { EntityFullName = "Other.Entity" })).Items);
            // Attaching a property to an entity name the definitions do not list must fail; any
            // exception type passes.
            await Assert.ThrowsAnyAsync<Exception>(() => service.Add(new DynamicEntityPropertyDto { EntityFullName = "Other.Entity", DynamicPropertyId = nickId }));
        }

        [Fact]
        public async Task All_values_of_a_record_are_replaced_listed_with_their_choices_and_cleaned()
        {
            var countryId = await AddPropertyAsync("Country", "COMBOBOX");
            var nickId = await AddPropertyAsync("Nick", "SINGLE_LINE_STRING");
            // The offered values are added as Peru then Chile, and AllValuesInputTypeHas is
            // expected in that same order.
            await Resolve<IDynamicPropertyValueAppService>().Add(new DynamicPropertyValueDto { DynamicPropertyId = countryId, Value = "Peru" });
            await Resolve<IDynamicPropertyValueAppService>().Add(new DynamicPropertyValueDto { DynamicPropertyId = countryId, Value = "Chile" });
            var entityProperties = Resolve<IDynamicEntityPropertyAppService>();
            await entityProperties.Add(new DynamicEntityPropertyDto { EntityFullName = UserEntity, DynamicPropertyId = countryId });
            await entityProperties.Add(new DynamicEntityPropertyDto { EntityFullName = UserEntity, DynamicPropertyId = nickId });
            var all = (await entityProperties.GetAll()).Items;
            // The value service keys on entity-property ids, not property ids, so each attachment
            // is picked out by the property it points to.
            var countryOfUser = all.Single(p => p.DynamicPropertyId == countryId).Id;
            var nickOfUser = all.Single(p => p.DynamicPropertyId == nickId).Id;
            var service = Resolve<IDynamicEntityPropertyValueAppService>();
            // Values are stored per record, identified by the entity name and a record id given as
            // a string.
            var recordInput = new GetAllDynamicEntityPropertyValuesInput { EntityFullName = UserEntity, EntityId = "7" };

            // One Peru value already exists before the bulk call, so InsertOrUpdateAllValues must
            // replace the record's values rather than add to them: the country ends with two
            // values, not three.
            await service.Add(new DynamicEntityPropertyValueDto { DynamicEntityPropertyId = countryOfUser, EntityId = "7", Value = "Peru" });
            // Each item's DynamicPropertyId field is given the entity-property id, and its Values
            // list becomes the full set of values for that record.
            await service.InsertOrUpdateAllValues(new InsertOrUpdateAllValuesInput
            {
                Items = new List<InsertOrUpdateAllValuesInputItem>
                {
                    new InsertOrUpdateAllValuesInputItem { DynamicPropertyId = countryOfUser, EntityId = "7", Values = new List<string> { "Chile", "Peru" } },
                    new InsertOrUpdateAllValuesInputItem { DynamicPropertyId = nickOfUser, EntityId = "7", Values = new List<string> { "Boss" } }
                }
            });
            var items = (await service.GetAllDynamicEntityPropertyValues(recordInput)).Items;
            var country = items.Single(i => i.PropertyName == "Country");

            Assert.Equal(new[] { "Peru", "Chile" }, country.AllValuesInputTypeHas);
            // The selected values are sorted before comparing, because the order they come back in
            // is not part of the expectation.
            Assert.Equal(new[] { "Chile", "Peru" }, country.SelectedValues.OrderBy(v => v));
            Assert.Equal(new[] { "Boss" }, items.Single(i => i.PropertyName == "Nick").SelectedValues);
            // This filter takes the property id rather than the entity-property id, and it counts
            // the two country values left after the replace.
            Assert.Equal(2, (await service.GetAll(new GetAllInput { DynamicPropertyId = countryId })).Items.Count);

            // CleanValues removes the record's values for one entity property; the property is
            // still listed for the record afterwards, with no selected values.
            await service.CleanValues(new CleanValuesInput { DynamicPropertyId = countryOfUser, EntityId = "7" });
            Assert.Empty((await service.GetAllDynamicEntityPropertyValues(recordInput)).Items.Single(i => i.PropertyName == "Country").SelectedValues);
        }

        [Fact]
        public async Task A_stored_value_is_read_updated_and_deleted()
        {
            var countryId = await AddPropertyAsync("Country", "COMBOBOX");
            await Resolve<IDynamicEntityPropertyAppService>().Add(new DynamicEntityPropertyDto { EntityFullName = UserEntity, DynamicPropertyId = countryId });
            // Single works here only because the constructor emptied the table, leaving the one
            // attachment just made.
            var countryOfUser = (await Resolve<IDynamicEntityPropertyAppService>().GetAll()).Items.Single().Id;
            var service = Resolve<IDynamicEntityPropertyValueAppService>();
            await service.Add(new DynamicEntityPropertyValueDto { DynamicEntityPropertyId = countryOfUser, EntityId = "7", Value = "Peru" });
            // Single also confirms that Add stored exactly one value row.
            var stored = Assert.Single((await service.GetAll(new GetAllInput { DynamicPropertyId = countryId })).Items);

            await service.Update(new DynamicEntityPropertyValueDto { Id = stored.Id, DynamicEntityPropertyId = countryOfUser, EntityId = "7", Value = "Chile" });
            // The listed Id is cast to int because Get and Delete take an int.
            Assert.Equal("Chile", (await service.Get((int)stored.Id)).Value);

            await service.Delete((int)stored.Id);
            Assert.Empty((await service.GetAll(new GetAllInput { DynamicPropertyId = countryId })).Items);
        }

        /// <summary>
        /// Add gives no id back here, so the new property is found again in GetAll by name; Single
        /// throws if the name is missing or appears twice.
        /// </summary>
        private async Task<int> AddPropertyAsync(string name, string inputType)
        {
            var service = Resolve<IDynamicPropertyAppService>();
            await service.Add(new DynamicPropertyDto { PropertyName = name, InputType = inputType });
            return (await service.GetAll()).Items.Single(p => p.PropertyName == name).Id;
        }
    }
}
