/*
 * Imports one economic-activity row at a time. The person is looked up, not created, by
 * identification type id, number and company. The live activity with the same trimmed code is
 * updated, or a new one is added, before saving and stamping the person's modification time.
 */
using Abp.Dependency;
using Peltafen.Compliance.Data;
using System.Linq;

namespace Peltafen.Compliance.People
{
    public partial class PersonActividadCaptureOnlyDataServices : DataServices, ITransientDependency
    {
        public PersonActividadCaptureOnlyDataServices()
        {
        }

        /// <summary>
        /// Stores the row as the activity of that code of the person of its identification.
        /// </summary>
        public override void Upsert(int? tenantId, long? userId, IDataModel model, string executionId, string data)
        {
            // The cast throws for any other model type.
            var row = (PersonActividadImportRow)model;
            var api = GetSqlServerApi(tenantId);
            using (api.DbContext)
            {
                // GetPerson only finds a person; unlike the person and customer imports, nothing
                // is added here. The .Value calls throw when tenantId or the type id is missing,
                // and IdentificationNumber must not be null.
                var person = PeopleImport.GetPerson(api, tenantId.Value, PeopleImport.ToLong(row.IdentificationTypeId).Value, row.IdentificationNumber.Trim(), PeopleImport.ToInt(row.CommonsEmpresaId));
                var code = PeopleImport.Trimmed(row.CodigoActividad);
                // The trimmed activity code is the match key within the person's live activities.
                var actividad = api.DbContext.PersonActividades.FirstOrDefault(a => a.TenantId == tenantId && a.PersonId == person.Id && !a.IsDeleted && a.CodigoActividad == code);
                if (actividad == null)
                {
                    actividad = new PersonActividad { TenantId = tenantId.Value, PersonId = person.Id, PersonTenantId = person.TenantId, CodigoActividad = code, CreatorUserId = userId, CreationTime = Abp.Timing.Clock.Now };
                    api.DbContext.PersonActividades.Add(actividad);
                }
                else
                {
                    actividad.LastModifierUserId = userId;
                    actividad.LastModificationTime = Abp.Timing.Clock.Now;
                }

                // A row with no descriptive id keeps the stored one. Name and type are overwritten
                // as given.
                actividad.DescriptiveId = PeopleImport.ToLong(row.CommonsDescriptiveId) ?? actividad.DescriptiveId;
                actividad.NombreActividad = PeopleImport.Trimmed(row.NombreActividad);
                actividad.TipoActividad = PeopleImport.Trimmed(row.TipoActividad);
                api.DbContext.SaveChanges();
                // Stamped after the save, so the recorded time follows the stored changes.
                api.SetPersonSystemLastModificationTime(person.Id, Abp.Timing.Clock.Now);
            }
        }
    }
}
