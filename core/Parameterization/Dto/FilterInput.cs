/*
 * Carries one free-text filter string.
 */
namespace Peltafen.Compliance.Parameterization.Dto
{
    public class FilterInput
    {
        public string Filter { get; set; }
    }
}
