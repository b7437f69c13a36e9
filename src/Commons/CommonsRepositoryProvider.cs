/*
 * Describes the fixed set of common catalog repositories, such as countries, business lines,
 * banks, businesses, branches, clients, people, profiles and currency valuations. It also finds
 * one of them by name. Each entry's navigation flag comes from a feature check for the given
 * tenant, so the list is rebuilt and every feature is checked again on each call. Lookup by name
 * builds the full list first and then searches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Uow;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;

namespace Peltafen.Compliance.Commons
{
    [UnitOfWork]
    public class CommonsRepositoryProvider : RepositoryProvider, ITransientDependency
    {
        public override string Caption => "Common";

        /// <summary>
        /// Matches with string.Equals on the given name, which is an ordinal, case-sensitive
        /// comparison. It returns null when no repository matches, and a null name throws when
        /// Equals is called on it.
        /// </summary>
        public override async Task<Repository> GetRepositoryAsync(int? tenantId, string name)
        {
            var result = default(Repository);
            var repositories = await GetRepositoriesAsync(tenantId);
            // When several entries share a name, FirstOrDefault returns the first one in array
            // order.
            if (repositories != null) { result = repositories.FirstOrDefault(x => name.Equals(x.Name)); }
            return result;
        }

        public override async Task<IEnumerable<Repository>> GetRepositoriesAsync(int? tenantId)
        {
            // The IsEnabledAsync calls are awaited one after another while the array initializer
            // runs, which makes ten feature checks per call. If any check throws, no list is
            // returned. Branches reuse the Businesses feature, so both entries are shown or hidden
            // together. The reference catalogs (countries, business lines, banks) have both
            // identifier flags false, and every entry from businesses onward has both set to true.
            return new Repository[]
            {
                new Repository(AuthorizationCommons.Routes.Country)
                {
                    // Display names are fixed Spanish text, not localized. Several of them differ
                    // from the names that DescriptiveRepositoryServices gives the same routes.
                    DisplayName = "Países",
                    IconName = "mdi mdi-earth",
                    Position = 1,
                    PermissionName = AuthorizationCommons.Permissions.Country,
                    HasSequentialIdentificator = false,
                    HasAutonumericIdentificator = false,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.Countries")
                },
                new Repository(AuthorizationCommons.Routes.MainActivity)
                {
                    DisplayName = "Lineas de Negocio",
                    IconName = "mdi mdi-factory",
                    Position = 2,
                    PermissionName = AuthorizationCommons.Permissions.MainActivity,
                    HasSequentialIdentificator = false,
                    HasAutonumericIdentificator = false,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.MainActivity")
                },
                new Repository(AuthorizationCommons.Routes.Bank)
                {
                    DisplayName = "Entidades Financieras",
                    IconName = "mdi mdi-cash-register",
                    Position = 3,
                    PermissionName = AuthorizationCommons.Permissions.Bank,
                    HasSequentialIdentificator = false,
                    HasAutonumericIdentificator = false,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.Banks")
                },
                new Repository(AuthorizationCommons.Routes.Business)
                {
                    DisplayName = "Empresas",
                    IconName = "mdi mdi-domain",
                    Position = 4,
                    PermissionName = AuthorizationCommons.Permissions.Business,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.Businesses")
                },
                new Repository(AuthorizationCommons.Routes.Subsidiary)
                {
                    DisplayName = "Sucursales",
                    IconName = "mdi mdi-home-city",
                    Position = 5,
                    PermissionName = AuthorizationCommons.Permissions.Subsidiary,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.Businesses")
                },
                new Repository(AuthorizationCommons.Routes.Client)
                {
                    DisplayName = "Clientes",
                    IconName = "mdi mdi-account-group",
                    Position = 6,
                    PermissionName = AuthorizationCommons.Permissions.Client,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.Clients")
                },
                new Repository(AuthorizationCommons.Routes.AuthorizedPerson)
                {
                    DisplayName = "Personas Autorizadas",
                    IconName = "mdi mdi-account-card",
                    Position = 7,
                    PermissionName = AuthorizationCommons.Permissions.AuthorizedPerson,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.AuthorizedPeople")
                },
                new Repository(AuthorizationCommons.Routes.IntermediaryPerson)
                {
                    DisplayName = "Personas Intermediarias",
                    IconName = "mdi mdi-account-card",
                    Position = 8,
                    PermissionName = AuthorizationCommons.Permissions.IntermediaryPerson,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.IntermediaryPeople")
                },
                new Repository(AuthorizationCommons.Routes.SuspiciousOriginProfile)
                {
                    DisplayName = "Operaciones Intentadas",
                    IconName = "mdi mdi-emoticon-sick",
                    Position = 8,
                    PermissionName = AuthorizationCommons.Permissions.SuspiciousOriginProfile,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.SuspiciousOriginProfiles")
                },
                new Repository(AuthorizationCommons.Routes.CurrencyValuation)
                {
                    DisplayName = "Valuaciones de Monedas",
                    IconName = "mdi mdi-currency-usd",
                    Position = 9,
                    PermissionName = AuthorizationCommons.Permissions.CurrencyValuation,
                    HasSequentialIdentificator = true,
                    HasAutonumericIdentificator = true,
                    IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.CurrencyValuations")
                }
            };
        }
    }
}
