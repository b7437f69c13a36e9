/*
 * Copies geography reference data (countries, states and cities) from the host context into each
 * tenant's existing rows. One non-transactional unit of work first reads every non-deleted
 * country, state and city into memory, along with the tenant list. Then, for each tenant, a new
 * unit of work is started and the tenant id is set. The code matches ids that exist both in memory
 * and in that tenant's non-deleted rows. It overwrites each matched row's values in hierarchy
 * order: a country, then that country's states, then each state's cities. Rows missing on either
 * side are neither inserted nor deleted. Every catch rethrows, so the first error ends the whole
 * run.
 */
using Abp;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.MultiTenancy;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Parameterization.Geo;

namespace Peltafen.Compliance.Parameterization
{
    /// <summary>
    /// Marked for the host side, because the source data is read before any tenant id is set.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Host)]
    public class ParametrizationGeoSyncronizationService : IHostDataSyncronizationService
    {
        public async Task SyncronizeAcrossDatabasesAsync()
        {
            try
            {
                var tenants = new List<Tenant>();
                var countriesList = new List<Country>();
                var statesList = new List<State>();
                var citiesList = new List<City>();

                // These options are reused for every tenant unit of work. There is no transaction,
                // and any ambient transaction is suppressed, so each SaveChangesAsync below
                // commits on its own.
                var uowOptions = new Abp.Domain.Uow.UnitOfWorkOptions()
                {
                    IsTransactional = false,
                    Timeout = null,
                    IsolationLevel = System.Transactions.IsolationLevel.ReadUncommitted,
                    Scope = TransactionScopeOption.Suppress
                };

                var uowManager = IocManager.Instance.Resolve<IUnitOfWorkManager>();

                using (var currentUnitOfWork = uowManager.Begin(uowOptions))
                {
                    var db = uowManager.Current.GetDbContext<ComplianceDbContext>();

                    // Filters are configured before reading, but only the Tenants query relies on
                    // them, because the other three reads call IgnoreQueryFilters.
                    UnitOfWorkHelper.SetTenantsFilters(db, multiTenancy: true, unitOfWorkManager: uowManager);

                    // With query filters ignored, soft-delete filtering is restated by hand, and
                    // rows of every tenant visible to this context are included, not only
                    // host-owned ones.
                    countriesList = await db.Countries
                                        .AsSingleQuery()
                                        .IgnoreQueryFilters()
                                        .Where(w => !w.IsDeleted)
                                        .AsNoTracking()
                                        .ToListAsync();

                    statesList = await db.States
                                    .AsSingleQuery()
                                    .IgnoreQueryFilters()
                                    .Where(w => !w.IsDeleted)
                                    .AsNoTracking()
                                    .ToListAsync();

                    citiesList = await db.Cities
                                    .AsSingleQuery()
                                    .IgnoreQueryFilters()
                                    .Where(w => !w.IsDeleted)
                                    .AsNoTracking()
                                    .ToListAsync();

                    tenants = db.Tenants.ToList();

                    // The reads are completed before the tenant loop, so the lists are untracked
                    // in-memory copies that are shared across all tenants.
                    await currentUnitOfWork.CompleteAsync();
                }                

                // Foreach over a ParallelQuery merges results back to this thread, so the body
                // runs one tenant at a time, in no guaranteed order.
                var teanantsIdsParallel = tenants.Select(s => s.Id).AsParallel();

                foreach (var tenantId in teanantsIdsParallel)
                {
                    // Each catch in this loop only rethrows, so one failing tenant stops the
                    // remaining tenants, while rows already saved stay saved.
                    try
                    {
                        var tenantUnitOfWork = IocManager.Instance.Resolve<IUnitOfWorkManager>().Begin(uowOptions);
                        // The tenant id is set before the context is obtained, so the context and
                        // the filters below are resolved for this tenant.
                        uowManager.Current.SetTenantId(tenantId);

                        var dbTenant = uowManager.Current.GetDbContext<ComplianceDbContext>();

                        UnitOfWorkHelper.SetTenantsFilters(dbTenant, multiTenancy: true, unitOfWorkManager: uowManager);

                        // With automatic change detection off, SaveChangesAsync writes only what
                        // SetValues explicitly marks as modified; Clear starts this tenant with an
                        // empty tracker.
                        dbTenant.ChangeTracker.AutoDetectChangesEnabled = false;
                        dbTenant.ChangeTracker.Clear();

                        var countrieIdsAll = countriesList
                            .Select(s => s.Id)
                            .AsParallel();

                        // Only ids present on both sides are updated; for example, host {1,2,3}
                        // and tenant {2,3,4} yields 2 and 3, so id 1 is not inserted and id 4 is
                        // left as is.
                        var countriesParallel = countrieIdsAll
                            .Intersect(
                                        dbTenant.Countries
                                        .Where(w => !w.IsDeleted)
                                        .Select(s => s.Id)
                                        .AsParallel()
                            );

                        foreach (var countryId in countriesParallel.AsEnumerable())
                        {
                            try
                            {

                                // Intersect guarantees the id is in the host list, so this
                                // in-memory lookup finds the source country.
                                var country = countriesList
                                    .AsQueryable()
                                    .Where(w => w.Id == countryId)
                                    .AsParallel()
                                    .FirstOrDefault();

                                // The tenant's countries are enumerated through the context and
                                // picked by id on the client; the result is tracked, which Entry
                                // needs to mark changes.
                                var countryEntry = dbTenant.Countries
                                    .AsEnumerable()
                                    .Where(w => w.Id == countryId)
                                    .Select(s => s)
                                    .AsParallel()
                                    .FirstOrDefault();

                                var entry1 = dbTenant.Entry(countryEntry);
                                // SetValues copies each host property value whose name matches
                                // onto the tracked tenant entity, by name, not by reference.
                                // Properties whose value changes are marked as modified; the
                                // tenant id is set back, so the row stays the tenant's.
                                entry1.CurrentValues.SetValues(country);
                                entry1.Property(nameof(Country.TenantId)).IsModified = false;

                                // Saving after each country means a failure in its states or
                                // cities leaves the country update in place.
                                await dbTenant.SaveChangesAsync();

                                // States are matched only under the current country, using the
                                // host list's CountryId.
                                var statesAllIds = statesList
                                    .AsQueryable()
                                    .Where(w => w.CountryId == country.Id)
                                    .Select(s => s.Id)
                                    .AsParallel();

                                var statesParallel = statesAllIds.Intersect(
                                    dbTenant.States
                                    .AsNoTracking()
                                    .IgnoreQueryFilters()
                                    .Where(w => w.CountryId == country.Id)
                                    .Where(w => !w.IsDeleted)
                                    .Select(s => s.Id)
                                    .AsParallel()
                                );

                                foreach (var stateId in statesParallel.AsEnumerable())
                                {
                                    try
                                    {

                                        // This source state comes from memory, limited to the
                                        // current country.
                                        var state = statesList
                                            .AsQueryable()
                                            .Where(w => w.CountryId == country.Id)
                                            .Where(w => w.Id == stateId)
                                            .AsParallel()
                                            .FirstOrDefault();

                                        // Like the match above, this lookup ignores query filters,
                                        // so a matched row hidden by the tenant filter is found too.
                                        var stateEntry = dbTenant.States
                                            .IgnoreQueryFilters()
                                            .Where(w => w.CountryId == country.Id)
                                            .Where(w => w.Id == stateId)
                                            .Select(s => s)
                                            .AsParallel()
                                            .FirstOrDefault();

                                        var entry2 = dbTenant.Entry(stateEntry);
                                        entry2.CurrentValues.SetValues(state);
                                        entry2.Property(nameof(State.TenantId)).IsModified = false;

                                        await dbTenant.SaveChangesAsync();

                                        // Cities are matched by both country and state, so a city
                                        // whose host StateId differs from the tenant's is not
                                        // updated.
                                        var citiesAllIds = citiesList
                                            .Where(w => w.CountryId == country.Id)
                                            .Where(w => w.StateId == state.Id)
                                            .Select(s => s.Id)
                                            .AsParallel();

                                        var citiesParallel = citiesAllIds
                                            .Intersect(
                                                dbTenant.Cities
                                                .AsNoTracking()
                                                .IgnoreQueryFilters()
                                                .Where(w => w.CountryId == country.Id)
                                                .Where(w => w.StateId == state.Id)
                                                .Where(w => !w.IsDeleted)
                                                .Select(s => s.Id).AsParallel()
                                            );

                                        foreach (var cityId in citiesParallel.AsEnumerable())
                                        {
                                            try
                                            {
                                                var city = citiesList
                                                    .Where(w => w.CountryId == country.Id)
                                                    .Where(w => w.StateId == state.Id)
                                                    .Where(w => w.Id == cityId)
                                                    .AsParallel()
                                                    .FirstOrDefault();

                                                // Like the state lookup, this ignores query filters,
                                                // and the found row is tracked for the update below.
                                                var cityEntry = dbTenant.Cities
                                                    .IgnoreQueryFilters()
                                                    .Where(w => w.CountryId == country.Id)
                                                    .Where(w => w.StateId == state.Id)
                                                    .Where(w => w.Id == cityId)
                                                    .Select(s => s)
                                                    .AsParallel()
                                                    .FirstOrDefault();

                                                var entry3 = dbTenant.Entry(cityEntry);
                                                entry3.CurrentValues.SetValues(city);
                                                entry3.Property(nameof(City.TenantId)).IsModified = false;

                                                await dbTenant.SaveChangesAsync();

                                            }
                                            catch (Exception)
                                            {
                                                throw;
                                            }
                                        }


                                    }
                                    catch (DbException)
                                    {
                                        throw;
                                    }
                                }


                            }
                            catch (DbUpdateException)
                            {
                                throw;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }

                        // The tenant unit of work is completed before the context and unit of work
                        // are disposed, and only when every country, state and city for this
                        // tenant saved without an exception.
                        await tenantUnitOfWork.CompleteAsync();
                        dbTenant.Dispose();
                        tenantUnitOfWork.Dispose();

                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public int Order => 0;
    }
}
