/*
 * A new sign-in token, returned with the user and tenant ids in encoded string form.
 */
namespace Peltafen.Compliance.Sessions.Dto
{
    public class UpdateUserSignInTokenOutput
    {
        public string SignInToken { get; set; }

        public string EncodedUserId { get; set; }

        public string EncodedTenantId { get; set; }
    }
}
