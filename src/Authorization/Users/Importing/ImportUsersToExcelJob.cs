/*
 * Runs as a background job that imports users from a stored Excel file. It loads the file in its
 * own short unit of work and parses it into rows. It then creates each importable row inside a
 * single unit of work under the job's tenant. Rows that were already marked invalid, or that fail
 * during creation, are collected with a reason instead of stopping the loop. Once all successful
 * creations are committed, only the rejected rows are passed on for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.BackgroundJobs;
using Abp.Authorization.Users;
using Abp.Dependency;
using Abp.UI;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.Authorization.Users.Dto;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;
using Abp.Collections.Extensions;
using Abp.Domain.Uow;
using Abp.EntityFrameworkCore.Uow;
using Abp.Runtime.Session;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Peltafen.Compliance.Authorization.Roles;
using Peltafen.Compliance.EntityFrameworkCore;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public partial class ImportUsersToExcelJob : AsyncBackgroundJob<ImportUsersFromExcelJobArgs>, ITransientDependency
    {
        public UserManager UserManager { get; set; }
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly IInvalidUserExporter _invalidUserExporter;
        private readonly IUserListExcelDataReader _userListExcelDataReader;

        public ImportUsersToExcelJob(IBinaryObjectManager binaryObjectManager,
            IInvalidUserExporter invalidUserExporter,
            IUserListExcelDataReader userListExcelDataReader
        )
        {
            _binaryObjectManager = binaryObjectManager;
            _invalidUserExporter = invalidUserExporter;
            _userListExcelDataReader = userListExcelDataReader;
        }

        [UnitOfWork]
        public override async Task ExecuteAsync(ImportUsersFromExcelJobArgs args)
        {
            // A missing file and an empty sheet are both treated as having nothing to import.
            var users = await GetUserListFromExcelOrNullAsync(args);
            if (users == null || users.Count == 0)
            {
                Logger.Warn("No user found in file to import.");
                return;
            }

            var invalidUsers = new List<ImportUserDto>();

            // A new unit of work wraps every row, so all successful users are committed together
            // at CompleteAsync.
            using (var uow = UnitOfWorkManager.Begin())
            {
                // The tenant is set explicitly because a background job has no request session to
                // take it from.
                using (CurrentUnitOfWork.SetTenantId(args.TenantId))
                {
                    foreach (var user in users)
                    {
                        if (user.CanBeImported())
                        {
                            try
                            {
                                await CreateUserAsync(user);
                            }
                            catch (UserFriendlyException exception)
                            {
                                // A user-friendly message, such as a password or identity error,
                                // is kept as the row's reason.
                                Logger.Warn("Could not import " + user.EmailAddress + ": " + exception.Message);
                                user.Exception = exception.Message;
                                invalidUsers.Add(user);
                            }
                            catch (Exception exception)
                            {
                                // Any other error is logged in full, but the row only records a
                                // generic reason.
                                Logger.Warn("Could not import " + user.EmailAddress + ": " + exception.ToString());
                                user.Exception = "Unknown error";
                                invalidUsers.Add(user);
                                // The row the database refused stays out of the next rows' saves.
                                CurrentUnitOfWork.GetDbContext<ComplianceDbContext>().ChangeTracker.Clear();
                            }
                        }
                        else
                        {
                            // A row that arrived with an Exception already set skips creation and
                            // goes straight into the invalid list.
                            invalidUsers.Add(user);
                        }
                    }

                    // This commits every user that passed. Failed rows have already been left out
                    // of the unit of work.
                    await uow.CompleteAsync();
                }
            }

            if (invalidUsers.Any())
            {
                await SaveInvalidUsersAsync(args, invalidUsers);
            }
        }

        /// <summary>
        /// The file is fetched in its own unit of work, which completes before parsing. The method
        /// returns null when the binary object id has no stored file.
        /// </summary>
        private async Task<List<ImportUserDto>> GetUserListFromExcelOrNullAsync(ImportUsersFromExcelJobArgs args)
        {
            using (var uow = UnitOfWorkManager.Begin())
            {
                using (CurrentUnitOfWork.SetTenantId(args.TenantId))
                {
                    var file = await _binaryObjectManager.GetOrNullAsync(args.BinaryObjectId);
                    uow.Complete();

                    if (file == null)
                    {
                        Logger.Warn("Could not found file in binary objects: " + args.BinaryObjectId);
                        return null;
                    }

                    var fileBytes = file.Bytes;
                    return _userListExcelDataReader.GetUsersFromExcel(fileBytes);
                }
            }
        }

        [UnitOfWork]
        protected virtual async Task CreateUserAsync(ImportUserDto input)
        {
            // New users are always active. The password is stored as a hash.
            var user = new User
            {
                Name = input.Name,
                Surname = input.Surname,
                EmailAddress = input.EmailAddress,
                PhoneNumber = input.PhoneNumber,
                IsActive = true,
                UserName = input.UserName,
                Password = new PasswordHasher<User>(new OptionsWrapper<PasswordHasherOptions>(new PasswordHasherOptions())).HashPassword(null, input.Password)
            };

            // Every password validator is checked against the plain password before anything is
            // saved, so a weak password throws before any user row exists. All errors from one
            // validator are joined as "Code Description" pairs separated by spaces.
            foreach (var validator in UserManager.PasswordValidators)
            {
                var validationResult = await validator.ValidateAsync(UserManager, user, input.Password);

                if (!validationResult.Succeeded)
                {
                    throw new UserFriendlyException(string.Join(" ", validationResult.Errors.Select(ie => $"{ie.Code} {ie.Description}")));
                }
            }

            var result = await UserManager.CreateAsync(user);
            // An identity failure, such as a duplicate user name, is turned into a user-friendly
            // error so the job records its message.
            if (!result.Succeeded)
            {
                throw new UserFriendlyException(string.Join(" ", result.Errors.Select(ie => $"{ie.Code} {ie.Description}")));
            }

            // When the role list is null, no roles are assigned.
            if (input.AssignedRoleNames != null)
            {
                var validRoles = new List<Role>();
                foreach (var roleName in input.AssignedRoleNames)
                {
                    // Roles are looked up by display name. A name with no match is dropped
                    // silently, so an unknown role does not reject the row.
                    var roleInDb = await UserManager.FindRoleByDisplayNameAsync(roleName);
                    if (roleInDb != null)
                        validRoles.Add(roleInDb);
                }
                // Roles are set using the internal Name of each matched role, not the display name
                // from the file.
                await UserManager.SetRoles(user, validRoles.Select(r => r.Name).ToList().ToArray());

                await UserManager.UpdateAsync(user);
            }
        }
    }
}
