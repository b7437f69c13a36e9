/*
 * Identifies the user to block, by id and optional tenant id.
 */
namespace Peltafen.Compliance.Friendships.Dto
{
    public class BlockUserInput
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }
    }
}
