// Stand-in for Abp.ZeroCore's setting store: setting values kept in the Setting table.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Threading;

namespace Abp.Configuration
{
    public class SettingStore : ISettingStore, ITransientDependency
    {
        private readonly IRepository<Setting, long> _settingRepository;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public SettingStore(IRepository<Setting, long> settingRepository, IUnitOfWorkManager unitOfWorkManager)
        {
            _settingRepository = settingRepository;
            _unitOfWorkManager = unitOfWorkManager;
        }

        public virtual Task<List<SettingInfo>> GetAllListAsync(int? tenantId, long? userId)
        {
            return InTenantAsync(tenantId, async () =>
                (await _settingRepository.GetAllListAsync(s => s.UserId == userId)).Select(ToSettingInfo).ToList());
        }

        public virtual Task<SettingInfo> GetSettingOrNullAsync(int? tenantId, long? userId, string name)
        {
            return InTenantAsync(tenantId, async () =>
            {
                var setting = await _settingRepository.FirstOrDefaultAsync(s => s.UserId == userId && s.Name == name);
                return setting == null ? null : ToSettingInfo(setting);
            });
        }

        public virtual Task DeleteAsync(SettingInfo settingInfo)
        {
            return InTenantAsync(settingInfo.TenantId, async () =>
            {
                await _settingRepository.DeleteAsync(s => s.UserId == settingInfo.UserId && s.Name == settingInfo.Name);
            });
        }

        public virtual Task CreateAsync(SettingInfo settingInfo)
        {
            return InTenantAsync(settingInfo.TenantId, async () =>
            {
                await _settingRepository.InsertAsync(new Setting
                {
                    TenantId = settingInfo.TenantId,
                    UserId = settingInfo.UserId,
                    Name = settingInfo.Name,
                    Value = settingInfo.Value
                });
                // Saved in the setting's tenant scope, so that an application setting written by a tenant keeps no tenant id.
                await _unitOfWorkManager.Current.SaveChangesAsync();
            });
        }

        public virtual Task UpdateAsync(SettingInfo settingInfo)
        {
            return InTenantAsync(settingInfo.TenantId, async () =>
            {
                var setting = await _settingRepository.FirstOrDefaultAsync(s => s.UserId == settingInfo.UserId && s.Name == settingInfo.Name);
                if (setting != null)
                {
                    setting.Value = settingInfo.Value;
                }
            });
        }

        public virtual List<SettingInfo> GetAllList(int? tenantId, long? userId)
        {
            return AsyncHelper.RunSync(() => GetAllListAsync(tenantId, userId));
        }

        public virtual SettingInfo GetSettingOrNull(int? tenantId, long? userId, string name)
        {
            return AsyncHelper.RunSync(() => GetSettingOrNullAsync(tenantId, userId, name));
        }

        public virtual void Delete(SettingInfo setting)
        {
            AsyncHelper.RunSync(() => DeleteAsync(setting));
        }

        public virtual void Create(SettingInfo setting)
        {
            AsyncHelper.RunSync(() => CreateAsync(setting));
        }

        public virtual void Update(SettingInfo setting)
        {
            AsyncHelper.RunSync(() => UpdateAsync(setting));
        }

        /// <summary>
        /// Each call runs in a unit of work with the current tenant set to the setting's tenant.
        /// The queries then match on user id and name only and leave the tenant to the data filter.
        /// Abp.ZeroCore's store instead turns that filter off and compares TenantId itself.
        /// </summary>
        private Task<T> InTenantAsync<T>(int? tenantId, System.Func<Task<T>> action)
        {
            return _unitOfWorkManager.WithUnitOfWorkAsync(async () =>
            {
                using (_unitOfWorkManager.Current.SetTenantId(tenantId))
                {
                    return await action();
                }
            });
        }

        private Task InTenantAsync(int? tenantId, System.Func<Task> action)
        {
            return InTenantAsync(tenantId, async () =>
            {
                await action();
                return true;
            });
        }

        private static SettingInfo ToSettingInfo(Setting setting)
        {
            return new SettingInfo(setting.TenantId, setting.UserId, setting.Name, setting.Value);
        }
    }
}
