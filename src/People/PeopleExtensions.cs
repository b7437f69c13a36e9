/*
 * Looks up people by identification within a tenant and company, falling back to the company's
 * parent company when the direct lookup finds nobody; also fetches a person by id and stamps a
 * person's system modification time with raw SQL.
 */
using System.Linq;
using Peltafen.Compliance.Data.Query;

namespace Peltafen.Compliance.People
{
    public static class PeopleExtensions
    {
        public static Person GetPerson(this SqlServerApi dbapi, int tenantId, string identification, long identificationTypeId, int? empresaId = null, bool findNotDeleted = true)
        {
            // Doubling single quotes lets the value sit inside the quoted literal of the filter
            // text built below.
            var safeIdentification = identification?.Replace("'", "''");

            // With findNotDeleted true it takes the first matching row; otherwise it takes the
            // match with the latest LastModificationTime.
            Person _findPerson(int _empresaId, bool? _findNotDeleted)
                => (findNotDeleted == true) ? 
                        dbapi.PeopleRepository.FirstOrDefaultByCondition($"tenant_id = {tenantId} and empresa_id = {_empresaId} and identification = '{safeIdentification}' and identification_type_id = {identificationTypeId}")
                        :
                        dbapi.PeopleRepository.FindByCondition($"tenant_id = {tenantId} and empresa_id = {_empresaId} and identification = '{safeIdentification}' and identification_type_id = {identificationTypeId}")
                            .OrderByDescending(x => x.LastModificationTime).FirstOrDefault()
                    ;

            // A null empresaId searches with empresa_id 0, and the method then returns null if
            // nothing is found.
            var person = _findPerson(empresaId ?? 0, findNotDeleted);
            if (person is not null)
                return person;

            if (empresaId != null)
            {
                // Loads company empresaId and its parent (empresa_matriz_id) and drops deleted
                // ones. It sorts on Id == empresaId, where false sorts first, so for company 5
                // with parent 2, company 2 is picked.
                var _empresa = dbapi.BaseCompaniesRepository.FindByCondition($@"tenant_id = {tenantId} and id in (
	                select e1.id
	                from base_companies e1
	                inner join base_companies e2 on (e2.tenant_id, e2.id) = ({tenantId}, {empresaId})
	                where (e1.tenant_id, e1.id) = ({tenantId}, {empresaId})
		                or (e1.tenant_id, e1.id) = (e2.tenant_id, e2.empresa_matriz_id)
	                )
                ").Where(e => !e.IsDeleted).OrderBy(e => e.Id == empresaId).FirstOrDefault(); //e1 es la propia empresa (pasada como parámetro) o la matriz de esa empresa, que va primero

                return _findPerson(_empresa.Id, findNotDeleted);
            }
            else
                return null;
        }

        public static Person GetPerson(this SqlServerApi dbapi, long personId)
            => dbapi.PeopleRepository.FirstOrDefault(personId);


        /// <summary>
        /// The timestamp is converted to the FLORIDA zone and formatted before it is written into
        /// the SQL literal.
        /// </summary>
        public static void SetPersonSystemLastModificationTime(this SqlServerApi dbapi, long personId, System.DateTime timestamp)
           => dbapi.ExecuteSql($@"
                update
				    base_persons
			    set
				    system_last_modification_time = '{timestamp.ToTimeZone(BaseCompanies.TimeZone.FLORIDA).ToSqlServerDateTimeMsFormat()}'
			    where
				    id = {personId}
            ");
    }
}
