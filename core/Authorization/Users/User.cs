using System;
using Abp.Authorization.Users;

namespace Peltafen.Compliance.Authorization.Users
{
    public class User : AbpUser<User>
    {
        public const string AdminUserName = "admin";

        public virtual string FirstName { get; set; }

        public virtual string LastName { get; set; }

        public virtual string SignInToken { get; set; }

        public void SetSignInToken()
        {
            SignInToken = Guid.NewGuid().ToString("N");
        }

        public void SetSignInToken(string impersonatorUserIdentifier)
        {
            SignInToken = Guid.NewGuid().ToString("N") + "|" + impersonatorUserIdentifier;
        }
    }
}
