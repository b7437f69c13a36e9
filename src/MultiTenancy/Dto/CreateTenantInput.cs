/*
 * Tenant creation input: all the template fields plus an optional template id.
 */
namespace Peltafen.Compliance.MultiTenancy.Dto
{
    public class CreateTenantInput : CreateTenantTemplateInput
    {
        public int? TemplateId { get; set; }
    }
}
