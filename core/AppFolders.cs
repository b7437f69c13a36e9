/*
 * Singleton that holds the name of the transaction files folder.
 */
using Abp.Dependency;

namespace Peltafen.Compliance
{
    public class AppFolders : IAppFolders, ISingletonDependency
    {
        public const string TransactionFiles = "TransactionFiles";
    }
}
