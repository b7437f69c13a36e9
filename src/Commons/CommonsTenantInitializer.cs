/*
 * Copies a source tenant's countries with their states, and its businesses with their branches,
 * into another tenant. The whole copy runs in one unit of work with the current tenant set to the
 * source. Each loaded row is reused as a new entity: its Id is set to zero, its TenantId is
 * changed, and its children are relinked to the parent's newly inserted id. A business or branch
 * with a blank code gets a generated code built from the current date and in-memory counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Uow;
using Abp.Linq.Extensions;
using Peltafen.Compliance.Data.Query;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Commons
{
    public partial class CommonsTenantInitializer : ITenantInitializer
    {
        public int Order => 20;

        /// <summary>
        /// Copies countries with their states and businesses with their branches from one tenant to
        /// another inside one unit of work. A failure is passed on to the caller.
        /// </summary>
        public async Task InitializeTenantAsync(int fromTenantId, int toTenantId)
        {
            try
            {
                using (var unitOfWork = UnitOfWorkManager.Begin())
                using (UnitOfWorkManager.Current.SetTenantId(fromTenantId))
                {
                    await InitializeTenantInformationAsync(fromTenantId, toTenantId);

                    // CompleteAsync commits the unit of work. If an exception skips it, disposing
                    // the unit of work does not commit the inserts.
                    await unitOfWork.CompleteAsync();
                }
            }
            catch (Exception ex)
            { throw; }
        }

        private async Task InitializeTenantInformationAsync(int fromTenantId, int toTenantId)
        {
            // The source tenant's descriptives are loaded once, and the entries named Country and
            // Business supply the DescriptiveId given to the copied rows.
            var descriptives = await DescriptiveRepository.GetAllListAsync(m => m.TenantId.Equals(fromTenantId));

            var model = descriptives?.FirstOrDefault(m => "Country".Equals(m.Name));
            foreach (var paises in await CountryRepository.GetAllListAsync(m => m.TenantId.HasValue && m.TenantId.Value.Equals(fromTenantId)))
            {
                // The old id is kept before it is reset, because the states are looked up by the
                // source country id.
                var countryId = paises.Id;
                // Setting the Id to zero makes the insert create a new row with a new key instead
                // of touching the source row.
                paises.Id = 0L;
                paises.TenantId = toTenantId;

                if (model != null) { paises.DescriptiveId = model.Id; }

                // InsertAndGetIdAsync writes the new key back into paises.Id, and the states below
                // are relinked to that key.
                await CountryRepository.InsertAndGetIdAsync(paises);

                foreach (var provincias in await StateRepository.GetAllListAsync(m => m.TenantId.HasValue &&
                                                        m.TenantId.Value.Equals(fromTenantId) && m.CountryId.Equals(countryId)))
                {
                    provincias.Id = 0L;
                    provincias.TenantId = toTenantId;
                    provincias.CountryId = paises.Id;

                    await StateRepository.InsertAsync(provincias);
                }
            }

            // The date is read once, so every generated code in this run uses the same year, month
            // and day.
            var date = DateTime.Now;
            var numeradores = new Dictionary<string, int>();

            model = descriptives?.FirstOrDefault(m => "Business".Equals(m.Name));
            foreach (var empresa in await BusinessRepository.GetAllListAsync(m => m.TenantId.HasValue && m.TenantId.Value.Equals(fromTenantId)))
            {
                var businessId = empresa.Id;
                empresa.Id = 0;
                empresa.TenantId = toTenantId;

                if (model != null) { empresa.DescriptiveId = model.Id; }

                // A business code is the four-digit year, the two-digit month and a counter. The
                // first blank-code business gets suffix 0, the next gets 1, and so on.
                if (string.IsNullOrEmpty(empresa.Code))
                {
                    var name = $"{date.Year.ToString("00")}{date.Month.ToString("00")}";
                    if (numeradores.Keys.Contains(name)) { numeradores[name] += 1; }
                    else { numeradores.Add(name, 0); }
                    empresa.Code = $"{name}{numeradores[name]}";
                }

                await BusinessRepository.InsertAndGetIdAsync(empresa);

                // Branches are found by the source business id kept before the reset, then
                // relinked to the business's new id.
                foreach (var sucursal in await BranchRepository.GetAllListAsync(m => m.TenantId.HasValue &&
                                          m.TenantId.Value.Equals(fromTenantId) && m.EmpresaId.Equals(businessId)))
                {
                    sucursal.Id = 0;
                    sucursal.TenantId = toTenantId;
                    sucursal.EmpresaId = empresa.Id;

                    if (string.IsNullOrEmpty(sucursal.Code))
                    {
                        // A branch key adds the day and the new business id, so each business has
                        // its own counter. Because of ++code, the first branch gets suffix 1, not
                        // 0, and every branch code ends in S.
                        var name = $"{date.Year.ToString("00")}{date.Month.ToString("00")}{date.Day.ToString("00")}{empresa.Id}";
                        var code = numeradores.Keys.Contains(name) ? numeradores[name] : 0;
                        numeradores[name] = ++code;
                        sucursal.Code = $"{name}{code}S";
                    }

                    await BranchRepository.InsertAsync(sucursal);
                }
            }
        }
    }
}
