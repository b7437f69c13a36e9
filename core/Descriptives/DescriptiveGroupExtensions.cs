using System.Linq;
using System.Threading.Tasks;
using Abp.Dependency;
using Peltafen.Compliance.Commons;

namespace Peltafen.Compliance.Descriptives
{
    public static class DescriptiveGroupExtensions
    {
        /// <summary>
        /// The groups asked for that the tenant's descriptive tables hold, under the names and display names asked for,
        /// with the stored entries; a group the tables lack is left out.
        /// </summary>
        public static async Task<DescriptiveGroupDto[]> GetInnerJoinGroupAsync(this DescriptiveGroupDto[] groups)
        {
            using (var provider = IocManager.Instance.ResolveAsDisposable<DescriptiveTablesProvider>())
            {
                var tables = await provider.Object.GetDescriptiveTablesDescriptorsAsync();
                return groups.Join(tables, g => g.Name, t => t.Name, (g, t) => new DescriptiveGroupDto(g.Name, g.DisplayName) { Values = t.Values })
                    .ToArray();
            }
        }

        /// <summary>
        /// The entries with an empty one first, so that a choice can be left blank.
        /// </summary>
        public static DescriptiveDto[] AddFirstEmpty(this DescriptiveDto[] values)
        {
            return new[] { new DescriptiveDto { Code = string.Empty, Name = string.Empty } }.Concat(values).ToArray();
        }
    }
}
