/*
 * Asks for a unit's details by OrganizationUnitId.
 */
namespace Peltafen.Compliance.Organizations.Dto
{
    public class GetOrganizationUnitDetailsInput
    {
        public GetOrganizationUnitDetailsInput()
        {
        }

        /// <summary>
        /// Takes OrganizationUnitId from a details DTO, not the DTO's own Id; a null DTO throws
        /// NullReferenceException.
        /// </summary>
        public GetOrganizationUnitDetailsInput(OrganizationUnitDetailsDto organizationUnitDetails)
        {
            OrganizationUnitId = organizationUnitDetails.OrganizationUnitId;
        }

        public long OrganizationUnitId { get; set; }
    }
}
