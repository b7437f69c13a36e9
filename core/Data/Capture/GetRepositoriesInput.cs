/*
 * Names used to narrow the list of repositories that is returned.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class GetRepositoriesInput
    {
        public string[] FilterRepositoryNames { get; set; }
    }
}
