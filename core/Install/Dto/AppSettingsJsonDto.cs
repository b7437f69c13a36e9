/*
 * Install-time data: the server site URL and the list of languages, plus a check result that says
 * whether the database exists.
 */
using System.Collections.Generic;
using Abp;

namespace Peltafen.Compliance.Install.Dto
{
    public class AppSettingsJsonDto
    {
        public string ServerSiteUrl { get; set; }

        public List<NameValue> Languages { get; set; }
    }

    public class CheckDatabaseOutput
    {
        public bool IsDatabaseExist { get; set; }
    }
}
