using Abp;
using Abp.Application.Features;
using Abp.Auditing;
using Abp.Authorization.Users;
using Abp.Configuration;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore;
using Abp.Json;
using Abp.Localization;
using Abp.Runtime.Session;
using Abp.UI;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Auditing
{
    /// <summary>
    /// Сервис получениия статистики для страниц аудита
    /// </summary>
    public abstract class AuditingStatsService : IAuditingStatsService
    {
        /// <summary>
        /// This is the key for lookup by name and the prefix of its localization keys. Lookups take
        /// the first match, so keep it unique among services.
        /// </summary>
        public abstract string ServiceName { get; }

        public abstract Task<AuditingStats> GetStatsAsync(int? tenantId);

        #region Зависимости

        #region IAbpSession

        /// <summary>
        /// Null when no unit of work is active.
        /// </summary>
        public IActiveUnitOfWork CurrentUnitOfWork => UnitOfWorkManager.Current;

        /// <summary>
        /// Используется для получения текущего контекста БД.
        /// </summary>
        public IDbContextProvider<ComplianceDbContext> DbContextProvider { get; set; }

        /// <summary>
        /// Dependencies are public settable properties, filled by property injection rather than
        /// through a constructor.
        /// </summary>
        public IFeatureChecker FeatureChecker { get; set; }

        public ILocalizationManager LocalizationManager { get; set; }

        /// <summary>
        /// Gets/sets name of the localization source that is used in this application service.
        /// It must be set in order to use the <see cref="L(string)"/> methods without a source name.
        /// </summary>
        public string LocalizationSourceName { get; set; }

        public ISettingManager SettingManager { get; set; }

        /// <summary>
        /// Gets/sets <see cref="IUnitOfWorkManager"/>.
        /// Most of the times, you don't need to use it since all methods are
        /// automatically transactional and use a unit of work.
        /// </summary>
        public IUnitOfWorkManager UnitOfWorkManager { get; set; }

        #endregion // IAbpSession

        #endregion // Зависимости

        #region Вспомогаталки

        /// <summary>
        /// Локализованная строка
        /// </summary>
        public string L(string name, params object[] args)
        {
            return L(LocalizationSourceName, name, args);
        }

        /// <summary>
        /// Локализированная строка без параметров
        /// </summary>
        public string L(string name)
        {
            return L(LocalizationSourceName, name);
        }

        /// <summary>
        /// Локализованная строка
        /// </summary>
        public string L(string sourceName, string name, params object[] args)
        {
            var text = LocalizationManager.GetString(sourceName, name);
            // Without arguments the text is returned as is, so any braces in it are kept. With
            // arguments, string.Format throws on malformed braces or an index past the arguments.
            if (args == null || args.Length == 0)
            {
                return text;
            }
            return string.Format(text, args);
        }

        /// <summary>
        /// Локализированная строка без параметров
        /// </summary>
        public string L(string sourceName, string name)
        {
            // A call with two strings binds here, not to the params overload, so the first string
            // is read as the source name.
            return LocalizationManager.GetString(sourceName, name);
        }
        #endregion

        /// <summary>
        /// Сортировка: от меньшего к большему
        /// </summary>
        public virtual int Order=> 0;
    }
}
