using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.Localization;
using Abp.Runtime.Session;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Commons;
using Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks;
using Peltafen.Compliance.People;
using Peltafen.Compliance.People.Customers;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// The forms of the people's entities: their answers, their check against the form's required controls, the
    /// entries their combos selected and the files they name.
    /// </summary>
    public partial class DynamicFormHelpers
    {
        public IDefinedDocumentRepository DefinedDocumentRepository { get; set; }

        public IRepository<CustomerKyc, long> CustomerKycRepository { get; set; }

        public IDocumentManagementServer DocumentManagementServer { get; set; }

        public ITempFileCacheManager TempFileCacheManager { get; set; }

        /// <summary>
        /// The entity's answers; an empty form of the entity's configuration when it has none.
        /// </summary>
        public async Task<DynFormData> GetDynFormDataAsync<T>(T entity)
        {
            var data = (entity as DynFormDataEntity)?.DynamicFormData;
            if (data != null)
            {
                return data;
            }

            var configuration = await GetEntityConfigurationAsync(entity);
            return new DynFormData { FormID = configuration?.ID ?? 0 };
        }

        public Task SaveDynamicFormDataAsync<T>(T entity, DynFormData data)
        {
            ((DynFormDataEntity)(object)entity).DynamicFormData = data;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks that the entity's form answers each required control of the entity's form configuration.
        /// </summary>
        public async Task<(bool success, string validationError, IList<ValidationResult> validationResults)> ValidateDynamicFormAsync<T>(T entity)
        {
            var configuration = await GetEntityConfigurationAsync(entity);
            var data = (entity as DynFormDataEntity)?.DynamicFormData;
            var results = (configuration?.Controls ?? new List<DynFormControl>())
                .Where(c => c.IsInputControl && !c.IsHostOnly && c.Required.IsActive && string.IsNullOrEmpty(data.GetStringValue(c.ID)) && string.IsNullOrEmpty(data.GetStringValue(c.Name)))
                .Select(c => new ValidationResult(string.Format(LocalizationManager.GetString(ComplianceConsts.LocalizationSourceName, "FormFieldIsRequired"), c.Name), new[] { c.Name }))
                .ToList();

            return (results.Count == 0, results.Count == 0 ? null : LocalizationManager.GetString(ComplianceConsts.LocalizationSourceName, "InvalidFormData"), results);
        }

        /// <summary>
        /// The file a member's form names (the name the document management server keeps it under), put in the
        /// temporary file cache.
        /// </summary>
        public async Task<(string tempFileId, string fileName, string contentType)> GetMemberFileDataAsync(object owner, string fileData)
        {
            var tenantId = (owner as IMustHaveTenant)?.TenantId ?? AbpSession.GetTenantId();
            var file = await DocumentManagementServer.GetFileAsync(tenantId, fileData);
            if (file == null)
            {
                return (null, fileData, null);
            }

            var token = Guid.NewGuid().ToString("N");
            TempFileCacheManager.SetFile(token, file.Value.Content);
            return (token, fileData, file.Value.FileType);
        }

        /// <summary>
        /// The risk level of a customer type and of a document category: the highest that their entries' sign names,
        /// at least wsRiskLevel.
        /// </summary>
        public async Task<WsRiskLevel> GetRiskLevel(WsRiskLevel wsRiskLevel, string customerType = null, long typeId = 0)
        {
            var signs = await _descriptiveRepository.GetAll()
                .Where(d => (customerType != null && d.PartitionKey == "CustomerType" && d.Code == customerType) || d.Id == typeId)
                .Select(d => d.Sign)
                .ToListAsync();

            return signs.Select(s => Enum.TryParse<WsRiskLevel>(s, out var level) ? level : wsRiskLevel).Append(wsRiskLevel).Max();
        }

        /// <summary>
        /// The entries of the descriptive table groupingValues; without one, the categories of the document types asked
        /// at the risk level.
        /// </summary>
        public async Task<List<Descriptive>> GetValuesForItemAsync(WsRiskLevel riskLevel, string groupingValues = null)
        {
            if (groupingValues != null)
            {
                return await _descriptiveRepository.GetAll().Where(d => d.PartitionKey == groupingValues && d.IsActive).OrderBy(d => d.Name).ToListAsync();
            }

            var categoryIds = DefinedDocumentRepository.GetAll().Where(d => d.IsActive && d.RiskLevel <= riskLevel).Select(d => d.ParentDescriptiveId);
            return await _descriptiveRepository.GetAll().Where(d => categoryIds.Contains(d.Id)).OrderBy(d => d.Name).ToListAsync();
        }

        /// <summary>
        /// The id of the descriptive entry a combo's answer (its option code, or already its id) names.
        /// </summary>
        public async Task<string> ResolveComboItemValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            long.TryParse(value, out var optionId);
            var id = await _descriptiveRepository.GetAll().Where(d => d.Code == value || d.Id == optionId).OrderByDescending(d => d.Code == value).Select(d => (long?)d.Id).FirstOrDefaultAsync();
            return id?.ToString();
        }

        /// <summary>
        /// Reads to its end before it returns: the people service starts several of these at once on the request's
        /// one context.
        /// </summary>
        public Task<ComboItem> GetDynamicComboItemValueAsync(long? id)
        {
            var descriptive = id == null ? null : _descriptiveRepository.FirstOrDefault(id.Value);
            return Task.FromResult(descriptive == null ? null : new ComboItem(descriptive));
        }

        public Task<ComboItem> GetDynamicComboItemValueAsync(string id)
        {
            return GetDynamicComboItemValueAsync(long.TryParse(id, out var value) ? value : (long?)null);
        }

        public async Task<ComboItem> GetDynamicComboItemValueByTableAsync(string table, long? id)
        {
            var descriptive = await _descriptiveRepository.FirstOrDefaultAsync(d => d.PartitionKey == table && d.Id == id);
            return descriptive == null ? null : new ComboItem(descriptive);
        }

        public Task<WorkerInputMember> GetWorkerInputMemberAsync(Customer customer)
        {
            return Task.FromResult(new WorkerInputMember { SenderMember = customer });
        }

        /// <summary>
        /// The member's last application: its latest KYC.
        /// </summary>
        public Task<long?> GetLastApplicationIdAsync(Customer member)
        {
            return CustomerKycRepository.GetAll()
                .Where(k => k.CustomerId == member.Id)
                .OrderByDescending(k => k.CreationTime)
                .Select(k => (long?)k.Id)
                .FirstOrDefaultAsync();
        }

        private async Task<DynamicFormConfigDto> GetEntityConfigurationAsync<T>(T entity)
        {
            var tenantId = entity is IMustHaveTenant { TenantId: not 0 } owned ? owned.TenantId : AbpSession.GetTenantId();
            return (await GetConfigurationsAsync(tenantId, typeof(T).Name)).OrderByDescending(c => c.Version).FirstOrDefault();
        }
    }
}
