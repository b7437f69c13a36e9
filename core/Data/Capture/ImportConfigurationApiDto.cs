/*
 * A list row of an API import configuration; AutoMapper fills it from the entity's properties with
 * the same names.
 */
using System;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Data.Capture
{
    [AutoMapFrom(typeof(ImportConfigurationApi))]
    public class ImportConfigurationApiDto
    {
        public long Id { get; set; }

        public Guid ConfigurationID { get; set; }

        public string RepositoryName { get; set; }

        public DateTime CreationTime { get; set; }

        public Repository Repository { get; set; }
    }
}
