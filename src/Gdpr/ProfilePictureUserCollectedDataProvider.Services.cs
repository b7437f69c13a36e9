/*
 * Exposes the user manager and the binary object manager as settable properties, which the
 * container fills after construction.
 */
using Abp.Dependency;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Gdpr
{
    public partial class ProfilePictureUserCollectedDataProvider : ITransientDependency
    {
        public UserManager UserManager { get; set; }

        public IBinaryObjectManager BinaryObjectManager { get; set; }
    }
}
