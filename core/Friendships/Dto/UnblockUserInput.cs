/*
 * Identifies the user to unblock, by id and optional tenant id.
 */
namespace Peltafen.Compliance.Friendships.Dto
{
    public class UnblockUserInput
    {
        public long UserId { get; set; }

        public int? TenantId { get; set; }
    }
}
