using System.ComponentModel.DataAnnotations.Schema;
using Abp.Domain.Entities.Auditing;
using Newtonsoft.Json;

namespace Peltafen.Compliance.Data.DynamicForms
{
    /// <summary>
    /// An entity a row of a data set reads by property name.
    /// </summary>
    public abstract class DataModelEntity : FullAuditedEntity<long>, IDataModel
    {
        public object GetValue(string propertyName)
        {
            return propertyName == null ? null : GetType().GetProperty(propertyName)?.GetValue(this);
        }
    }

    /// <summary>
    /// An entity with the answers to its form, kept as JSON in SerializedDynFormData.
    /// </summary>
    public abstract class DynFormDataEntity : DataModelEntity
    {
        public virtual string SerializedDynFormData { get; set; }

        [NotMapped]
        public DynFormData DynamicFormData
        {
            get => string.IsNullOrWhiteSpace(SerializedDynFormData) ? null : JsonConvert.DeserializeObject<DynFormData>(SerializedDynFormData);
            set => SerializedDynFormData = value == null ? null : JsonConvert.SerializeObject(value);
        }
    }
}
