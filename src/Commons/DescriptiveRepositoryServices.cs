/*
 * Declares which repositories the descriptive services handle, and which lookup columns each
 * repository's grid gets; every repository is routed to DescriptiveDataServices. The repository
 * list is stored once in the shared static list on RepositoryServices the first time
 * DoesServiceRepositoryAsync finds it empty, and the base implementation then answers the
 * question. Column options come from descriptive groups loaded by name and are added by four
 * separate switches in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Features;
using Abp.Dependency;
using Abp.Linq.Extensions;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Descriptives;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Commons
{
    public class DescriptiveRepositoryServices : RepositoryServices, ITransientDependency
    {
        public DescriptiveRepositoryServices(DescriptiveTablesProvider descriptiveTablesProvider, IFeatureChecker featureChecker)
        {
        }

        public override async Task<bool> DoesServiceRepositoryAsync(int? tenantId, string repositoryName)
        {
            // The list is filled only while the shared static list is empty. Its navigation flags
            // are therefore computed for the tenant of the call that fills it, and later calls for
            // any tenant reuse those same entries.
            if (RepositoryServices.repositories.Count == 0)
            {
                // Routes, permissions and features match those in CommonsRepositoryProvider, but
                // some display names differ, such as the ones for MainActivity, Client,
                // IntermediaryPerson and SuspiciousOriginProfile.
                repositories = new Repository[]
                {
                    new Repository(AuthorizationCommons.Routes.Country)
                    {
                        // As with the other list, each IsEnabledAsync call is awaited in turn
                        // during initialization, so an exception leaves the shared list unfilled.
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
                        DisplayName = "Configuración de Lineas de Negocio",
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
                        DisplayName = "Cuestionario de Ingreso de Clientes",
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
                        DisplayName = "Cuestionario de Personas Intermediarias",
                        IconName = "mdi mdi-account-card",
                        Position = 8,
                        PermissionName = AuthorizationCommons.Permissions.IntermediaryPerson,
                        HasSequentialIdentificator = true,
                        HasAutonumericIdentificator = true,
                        IsNavigationEnabled = await IsEnabledAsync(tenantId, "CompliancePlatform.IntermediaryPeople")
                    },
                    new Repository(AuthorizationCommons.Routes.SuspiciousOriginProfile)
                    {
                        DisplayName = "Perfil Origen de Fondo",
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
            // The answer comes from the base implementation once the shared list is in place.
            return await base.DoesServiceRepositoryAsync(tenantId, repositoryName);
        }

        public override async Task<IEnumerable<RepositoryColumnOptions>> GetColumnsOptionsAsync(int? tenantId, string repositoryName)
        {
            var options = new List<RepositoryColumnOptions>();
            // Each group pairs a descriptive name with its display label. The switches below look
            // up the groups by the name in the first argument.
            var namesGroups = new DescriptiveGroupDto[]
            {
                new DescriptiveGroupDto("Country", "Países"),
                new DescriptiveGroupDto("State", "Provincias"),
                new DescriptiveGroupDto("MainActivity", "Lineas de Negocio"),
                new DescriptiveGroupDto("Bank", "Entidades Financieras"),

            };
            // If a group is missing from the result, FirstOrDefault below returns null, and
            // reading Values from it throws NullReferenceException.
            var groups = await namesGroups.GetInnerJoinGroupAsync();

            // Each of the four switches adds at most one column, so a repository collects one
            // column from every switch that lists it, always in the order Country, MainActivity,
            // Bank, State. For example, Client gets Country, MainActivity and Bank, while
            // AuthorizedPerson gets Country and State.
            switch (repositoryName)
            {
                case AuthorizationCommons.Routes.Bank:
                case AuthorizationCommons.Routes.Client:
                case AuthorizationCommons.Routes.Country:
                case AuthorizationCommons.Routes.AuthorizedPerson:
                case AuthorizationCommons.Routes.IntermediaryPerson:
                case AuthorizationCommons.Routes.MainActivity:
                case AuthorizationCommons.Routes.CurrencyValuation:
                case AuthorizationCommons.Routes.SuspiciousOriginProfile:
                    {
                        // The column is keyed by the Country route, and its choices are the
                        // Country group's values passed through AddFirstEmpty.
                        options.Add(new DescriptiveColumnOption(AuthorizationCommons.Routes.Country)
                        {
                            Options = groups.FirstOrDefault(x => "Country".Equals(x.Name)).Values.AddFirstEmpty()
                        });

                        break;
                    }
            }

            switch (repositoryName)
            {
                case AuthorizationCommons.Routes.Client:
                case AuthorizationCommons.Routes.MainActivity:
                    {
                        // Only Client and MainActivity get the business-line column.
                        options.Add(new DescriptiveColumnOption(AuthorizationCommons.Routes.MainActivity)
                        {
                            Options = groups.FirstOrDefault(x => "MainActivity".Equals(x.Name)).Values.AddFirstEmpty()
                        });

                        break;
                    }
            }

            switch (repositoryName)
            {
                case AuthorizationCommons.Routes.Client:
                    {
                        // Only Client gets the bank column.
                        options.Add(new DescriptiveColumnOption(AuthorizationCommons.Routes.Bank)
                        {
                            Options = groups.FirstOrDefault(x => "Bank".Equals(x.Name)).Values.AddFirstEmpty()
                        });

                        break;
                    }
            }

            switch (repositoryName)
            {
                case AuthorizationCommons.Routes.AuthorizedPerson:
                case AuthorizationCommons.Routes.IntermediaryPerson:
                    {
                        // Both person repositories get a column keyed by the State route and
                        // filled from the State group.
                        options.Add(new DescriptiveColumnOption(AuthorizationCommons.Routes.State)
                        {
                            Options = groups.FirstOrDefault(x => "State".Equals(x.Name)).Values.AddFirstEmpty()
                        });

                        break;
                    }
            }

            // A repository that matches none of the switches, such as Business or Subsidiary, gets
            // an empty list.
            return options;
        }

        public override Type GetRepositoryDataServiceType(string repositoryName)
        {
            // Every repository name, known or not, maps to DescriptiveDataServices, whose Upsert
            // casts the incoming model to Descriptive.
            return typeof(DescriptiveDataServices);
        }
    }
}
