/*
 * Every read and write opens its own RequiresNew unit of work, so a status change commits at once,
 * apart from the caller's transaction. Properties are found by reflection from their names, and
 * values pass as text through ToText and FromText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Transactions;
using Abp.Domain.Uow;

namespace Peltafen.Compliance.Agent
{
    /// <summary>
    /// Reads and writes the columns of a TaskStatus row by name, as text, each in its own unit of
    /// work within the row's tenant. Booleans read as "1" or "0" and take "1", "0", "True" or
    /// "False"; times are read and written in the current culture.
    /// </summary>
    public partial class TaskStatusService
    {
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly TaskStatusRepository _taskStatusRepository;

        public TaskStatusService(IUnitOfWorkManager unitOfWorkManager, TaskStatusRepository taskStatusRepository)
        {
            _unitOfWorkManager = unitOfWorkManager;
            _taskStatusRepository = taskStatusRepository;
        }

        private void InsertExecution(TaskStatus execution)
        {
            // The id is always assigned here, overwriting any id the caller set.
            execution.Id = Guid.NewGuid().ToString();
            using (var uow = _unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            {
                _taskStatusRepository.Insert(execution);
                uow.Complete();
            }
        }

        private string ReadTaskStatusProperty(int? tenantId, string id, string propertyName)
        {
            using (var uow = _unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                var execution = _taskStatusRepository.Get(id);
                uow.Complete();
                // The property is read by reflection after Complete, on the entity already loaded;
                // the name must match a TaskStatus property exactly.
                return ToText(typeof(TaskStatus).GetProperty(propertyName).GetValue(execution));
            }
        }

        private async Task<string> ReadTaskStatusPropertyAsync(int? tenantId, string id, string propertyName)
        {
            using (var uow = _unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                var execution = await _taskStatusRepository.GetAsync(id);
                await uow.CompleteAsync();
                return ToText(typeof(TaskStatus).GetProperty(propertyName).GetValue(execution));
            }
        }

        private void SetTaskStatusProperty(int tenantId, string id, string propertyName, string value)
        {
            SetTaskStatusProperties(tenantId, id, new[] { new KeyValuePair<string, string>(propertyName, value) });
        }

        internal void SetTaskStatusProperties(int tenantId, string id, IEnumerable<KeyValuePair<string, string>> values)
        {
            using (var uow = _unitOfWorkManager.Begin(TransactionScopeOption.RequiresNew))
            using (_unitOfWorkManager.Current.SetTenantId(tenantId))
            {
                // Get throws when no row with this id exists in the tenant.
                var execution = _taskStatusRepository.Get(id);
                foreach (var value in values)
                {
                    var property = typeof(TaskStatus).GetProperty(value.Key);
                    property.SetValue(execution, FromText(value.Value, property.PropertyType));
                }

                // The modification time is stamped in UTC every time, even when values is empty.
                execution.LastModificationTime = DateTime.UtcNow;
                uow.Complete();
            }
        }

        /// <summary>
        /// Booleans become "1" or "0"; everything else goes through ToString in the current
        /// culture, which is how DateTime values come out.
        /// </summary>
        private static string ToText(object value)
        {
            return value switch
            {
                null => null,
                bool flag => flag ? "1" : "0",
                _ => value.ToString()
            };
        }

        /// <summary>
        /// Empty or null text gives the type's empty value: the text itself for string, null for a
        /// nullable type, and the default otherwise. So "" becomes null for int? and 0 for int.
        /// Booleans accept "1" and "0" first, then go to bool.Parse, so "yes" throws
        /// FormatException. Numbers parse invariantly, so "1534" becomes a long.
        /// </summary>
        private static object FromText(string text, Type type)
        {
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (string.IsNullOrEmpty(text))
            {
                return targetType == typeof(string) ? text : (type == targetType ? Activator.CreateInstance(type) : null);
            }

            if (targetType == typeof(bool))
            {
                return text == "1" || (text != "0" && bool.Parse(text));
            }

            if (targetType == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.CurrentCulture);
            }

            return Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
        }
    }
}
