/*
 * The same filters as GetEntityChangeInput under a separate type name.
 */
namespace Peltafen.Compliance.Auditing.Dto
{
    public class GetEntityTypeChangeInput : GetEntityChangeInput
    {
    }
}
