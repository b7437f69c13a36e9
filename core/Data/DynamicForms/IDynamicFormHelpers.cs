/*
 * An interface with no members.
 */
namespace Peltafen.Compliance.Data.DynamicForms
{
    public interface IDynamicFormHelpers
    {
    }
}
