/*
 * Holds the identification type's data kind enum and its edit, read and list request shapes. The
 * edit input maps both ways with the entity, while the read model maps from either the entity or
 * the edit input.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Peltafen.Compliance.Commons
{
    public enum IdentificationDataType
    {
        /// <summary>
        /// Person is 0, so an unset DataType means Person.
        /// </summary>
        Person,
        Company
    }

    [AutoMap(typeof(IdentificationType))]
    public class IdentificationTypeEditInput
    {
        /// <summary>
        /// Nullable, unlike the entity's long key.
        /// </summary>
        public long? Id { get; set; }

        public string Name { get; set; }

        public IdentificationDataType DataType { get; set; }

        public int Order { get; set; }

        public int IdentificationTypeInt { get; set; }

        public bool IdentificationTypeSetupMandatory { get; set; }

        public bool ItBelongsToDynamicTabPerson { get; set; }

        public string TipoDocumentoIdentidadSunat { get; set; }

        public int BlockSystem { get; set; }
    }

    [AutoMapFrom(typeof(IdentificationType), typeof(IdentificationTypeEditInput))]
    public class IdentificationTypeDto
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public IdentificationDataType DataType { get; set; }

        public int Order { get; set; }

        public int IdentificationTypeInt { get; set; }

        public string TipoDocumentoIdentidadSunat { get; set; }

        /// <summary>
        /// Filled from the entity's soft-delete flag. Mapping from the edit input, which has no
        /// such field, leaves it false.
        /// </summary>
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// Paged request for one DataType, which is Person when left unset.
    /// </summary>
    public class IdentificationTypeListInput : PagedResultRequestDto
    {
        public IdentificationDataType DataType { get; set; }
    }
}
