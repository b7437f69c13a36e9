/*
 * Tests the property service and the service for the values a property offers: adding, listing,
 * updating and deleting, looking up input types, refusing unknown input types and taken names, and
 * checking permissions. The constructor clears the property tables so the Single checks count only
 * the test's own rows. The permission test writes grants straight into the database and then
 * switches AbpSession.UserId, so every later call runs as that user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.Authorization;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.DynamicEntityProperties;
using Peltafen.Compliance.DynamicEntityProperties.Dto;
using Xunit;

namespace Peltafen.Compliance.Tests.DynamicEntityProperties
{
    public class DynamicPropertyAppServiceTests : ComplianceTestBase
    {
        public DynamicPropertyAppServiceTests()
        {
            // These tests count their own properties: the seeded Code of the identification types is set aside.
            UsingDbContext(c => c.DynamicEntityProperties.ExecuteDelete() + c.DynamicProperties.ExecuteDelete());
        }

        [Fact]
        public async Task Dynamic_properties_are_added_listed_updated_and_deleted()
        {
            var service = Resolve<IDynamicPropertyAppService>();

            // Only Country is given a DisplayName; Nick is added without one.
            await service.Add(new DynamicPropertyDto { PropertyName = "Country", DisplayName = "Country", InputType = "COMBOBOX" });
            await service.Add(new DynamicPropertyDto { PropertyName = "Nick", InputType = "SINGLE_LINE_STRING" });
            var nick = (await service.GetAll()).Items.Single(p => p.PropertyName == "Nick");
            // The update sends every field again, renaming Nick to Nickname and giving it a
            // display name, under the same id.
            await service.Update(new DynamicPropertyDto { Id = nick.Id, PropertyName = "Nickname", DisplayName = "Nick name", InputType = "SINGLE_LINE_STRING" });

            Assert.Equal("Nick name", (await service.Get(nick.Id)).DisplayName);
            await service.Delete(nick.Id);
            // After the delete only Country remains, and Single also proves that no extra row was
            // created.
            Assert.Equal("Country", Assert.Single((await service.GetAll()).Items).PropertyName);
            Assert.Equal("COMBOBOX", service.FindAllowedInputType("COMBOBOX").Name);
            // An unknown name makes FindAllowedInputType return null rather than throw, while Add
            // with such a name is expected to fail.
            Assert.Null(service.FindAllowedInputType("UNKNOWN"));
        }

        [Fact]
        public async Task A_property_of_an_undefined_input_type_or_with_a_taken_name_is_refused()
        {
            var service = Resolve<IDynamicPropertyAppService>();
            await service.Add(new DynamicPropertyDto { PropertyName = "Country", InputType = "COMBOBOX" });

            // Refused because the input type is not defined.
            await Assert.ThrowsAnyAsync<Exception>(() => service.Add(new DynamicPropertyDto { PropertyName = "Other", InputType = "UNKNOWN" }));
            // Refused because the name Country is already taken, even though the input type
            // differs.
            await Assert.ThrowsAnyAsync<Exception>(() => service.Add(new DynamicPropertyDto { PropertyName = "Country", InputType = "CHECKBOX" }));
        }

        [Fact]
        public async Task The_value_permissions_do_not_change_the_properties()
        {
            var service = Resolve<IDynamicPropertyAppService>();
            await service.Add(new DynamicPropertyDto { PropertyName = "Country", InputType = "COMBOBOX" });
            var country = (await service.GetAll()).Items.Single();
            var clerk = CreateUser("clerk");
            UsingDbContext(c =>
            {
                // The clerk is given the properties page permission and the create, edit and
                // delete permissions for values; the test expects these grants not to allow
                // adding, updating or deleting a property.
                foreach (var name in new[] { AppPermissions.Pages_Administration_DynamicProperties, AppPermissions.Pages_Administration_DynamicPropertyValue_Create, AppPermissions.Pages_Administration_DynamicPropertyValue_Edit, AppPermissions.Pages_Administration_DynamicPropertyValue_Delete })
                {
                    // Grants are written as user permission rows in the session's tenant;
                    // SaveChanges is returned so the lambda yields a value.
                    c.UserPermissions.Add(new UserPermissionSetting { TenantId = AbpSession.TenantId, UserId = clerk, Name = name, IsGranted = true });
                }
                return c.SaveChanges();
            });

            // From here on, every service call runs as the clerk.
            AbpSession.UserId = clerk;

            await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.Add(new DynamicPropertyDto { PropertyName = "Nick", InputType = "SINGLE_LINE_STRING" }));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.Update(new DynamicPropertyDto { Id = country.Id, PropertyName = "Land", InputType = "COMBOBOX" }));
            await Assert.ThrowsAsync<AbpAuthorizationException>(() => service.Delete(country.Id));
            // Listing is still allowed, and the unchanged name shows that the refused update wrote
            // nothing.
            Assert.Equal("Country", Assert.Single((await service.GetAll()).Items).PropertyName);
        }

        [Fact]
        public async Task The_values_a_property_offers_are_added_listed_updated_and_deleted()
        {
            await Resolve<IDynamicPropertyAppService>().Add(new DynamicPropertyDto { PropertyName = "Country", InputType = "COMBOBOX" });
            var propertyId = (await Resolve<IDynamicPropertyAppService>().GetAll()).Items.Single().Id;
            var service = Resolve<IDynamicPropertyValueAppService>();

            await service.Add(new DynamicPropertyValueDto { DynamicPropertyId = propertyId, Value = "Peru" });
            await service.Add(new DynamicPropertyValueDto { DynamicPropertyId = propertyId, Value = "Mexico" });
            // The property id is passed wrapped in an EntityDto.
            var values = (await service.GetAllValuesOfDynamicProperty(new EntityDto(propertyId))).Items;
            var mexico = values.Single(v => v.Value == "Mexico");
            // The accented value is expected to be stored and read back unchanged.
            await service.Update(new DynamicPropertyValueDto { Id = mexico.Id, DynamicPropertyId = propertyId, Value = "México" });
            await service.Delete((int)values.Single(v => v.Value == "Peru").Id);

            Assert.Equal("México", (await service.Get((int)mexico.Id)).Value);
            Assert.Equal("México", Assert.Single((await service.GetAllValuesOfDynamicProperty(new EntityDto(propertyId))).Items).Value);
        }
    }
}
