using System.Collections.Generic;
using System.Threading.Tasks;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;
using Peltafen.Compliance.Notifications;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public partial class ImportUsersToExcelJob
    {
        public IAppNotifier AppNotifier { get; set; }

        /// <summary>
        /// Exports the rows that could not be imported and tells the importing user where to fetch the file.
        /// </summary>
        private async Task SaveInvalidUsersAsync(ImportUsersFromExcelJobArgs args, List<ImportUserDto> invalidUsers)
        {
            var file = _invalidUserExporter.ExportToFile(invalidUsers);
            using (var uow = UnitOfWorkManager.Begin())
            {
                await AppNotifier.SomeUsersCouldntBeImported(args.User, file);
                await uow.CompleteAsync();
            }
        }
    }
}
