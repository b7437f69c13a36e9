/*
 * Imports one corporate-structure member per row. The owning person is looked up, not created, by
 * identification type id, number and company. The live member with the same trimmed name is
 * updated, or a new one is added. Its level-1 capacity is set to the name of the chosen
 * descriptive before saving and stamping the person's modification time.
 */
using Abp.Application.Services.Dto;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Localization;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Data;
using Peltafen.Compliance.Data.DynamicForms;
using System.Linq;

namespace Peltafen.Compliance.People.Structures
{
    public partial class CorporateStructureCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public CorporateStructureCaptureOnlyDataServices()
        {
        }

        /// <summary>
        /// Stores the row as the member of that name of the corporate structure of the person of its
        /// identification, with its capacity (the descriptive's name).
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type.
            var row = (CorporateStructureImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                // GetPerson finds but never adds the owning person. The .Value calls throw on a
                // missing tenant or type id, and IdentificationNumber must not be null.
                var person = PeopleImport.GetPerson(api, tenantId.Value, PeopleImport.ToLong(row.IdentificationTypeId).Value, row.IdentificationNumber.Trim(), PeopleImport.ToInt(row.CommonsEmpresaId));
                var name = PeopleImport.Trimmed(row.Name);
                // The trimmed member name is the key within the person's live structure.
                var member = api.DbContext.CorporateStructure.FirstOrDefault(c => c.TenantId == tenantId && c.PersonId == person.Id && !c.IsDeleted && c.Name == name);
                if (member == null)
                {
                    member = new CorporateStructure { TenantId = tenantId.Value, PersonId = person.Id, Name = name, CreatorUserId = userId, CreationTime = Abp.Timing.Clock.Now };
                    api.DbContext.CorporateStructure.Add(member);
                }
                else
                {
                    member.LastModifierUserId = userId;
                    member.LastModificationTime = Abp.Timing.Clock.Now;
                }

                var descriptiveId = PeopleImport.ToLong(row.CommonsDescriptiveId);
                // The capacity stores the descriptive's name, not its id. With no id, or an id
                // that matches nothing, FirstOrDefault yields null and the stored capacity is
                // cleared. The KYC document prints this level-1 capacity for members whose level 1
                // is not a person.
                member.CapacityOrJurisdictionLevel1 = api.DbContext.Descriptives.Where(d => d.Id == descriptiveId).Select(d => d.Name).FirstOrDefault();
                api.DbContext.SaveChanges();
                // Stamped after the save, so the recorded time follows the stored changes.
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }
    }
}
