/*
 * Receives the settings manager, an IoC resolver, the binary object manager and the notifier
 * through its one constructor. Each is kept in a read-only field for the job's other members, so
 * none of them can be swapped after construction.
 */
using Abp.Configuration;
using Abp.Dependency;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Gdpr
{
    public partial class UserCollectedDataPrepareJob
    {
        private readonly ISettingManager _settingManager;
        private readonly IIocResolver _iocResolver;
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly IAppNotifier _appNotifier;

        public UserCollectedDataPrepareJob(
            ISettingManager settingManager,
            IIocResolver iocResolver,
            IBinaryObjectManager binaryObjectManager,
            IAppNotifier appNotifier)
        {
            _settingManager = settingManager;
            _iocResolver = iocResolver;
            _binaryObjectManager = binaryObjectManager;
            _appNotifier = appNotifier;
        }
    }
}
