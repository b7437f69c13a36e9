/*
 * Who does a step: User is 0 and the default, Organization is 1.
 */
namespace Peltafen.Compliance.Workflows
{
    public enum StepType
    {
        User,
        Organization
    }
}
