/*
 * Accepts an uploaded spreadsheet, stores its bytes as a binary object for the current tenant, and
 * queues a background job that receives the object's id, so the request returns before any users
 * are imported. The two GET actions build spreadsheet files through the exporter: one from a fixed
 * example, and one from every user the user manager returns, sorted by user name and carrying role
 * names. On the import path, the save must finish before the job is queued, because the job finds
 * the file only through the id in its arguments.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.AspNetCore.Mvc.Authorization;
using Abp.AspNetCore.Mvc.Controllers;
using Abp.BackgroundJobs;
using Abp.Runtime.Session;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Authorization.Users.Dto;
using Peltafen.Compliance.Authorization.Users.Exporting;
using Peltafen.Compliance.Authorization.Users.Importing;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Storage;

namespace Peltafen.Compliance.Web.Controllers
{
    /// <summary>
    /// The user Excel import: a posted .xlsx is stored and ImportUsersToExcelJob enqueued for it; the sheet it reads
    /// and the tenant's users come out as .xlsx files.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [AbpMvcAuthorize]
    public class UsersController : AbpController
    {
        /// <summary>
        /// Stores the uploaded file; the id of the saved object is what the queued import job
        /// receives.
        /// </summary>
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly IBackgroundJobManager _backgroundJobManager;
        private readonly IUserListExcelExporter _userListExcelExporter;
        private readonly UserManager _userManager;

        public UsersController(
            IBinaryObjectManager binaryObjectManager,
            IBackgroundJobManager backgroundJobManager,
            IUserListExcelExporter userListExcelExporter,
            UserManager userManager)
        {
            _binaryObjectManager = binaryObjectManager;
            _backgroundJobManager = backgroundJobManager;
            _userListExcelExporter = userListExcelExporter;
            _userManager = userManager;
        }

        [HttpPost]
        public async Task ImportFromExcel(IFormFile file)
        {
            // The whole upload is buffered in memory because a BinaryObject is built from a byte
            // array.
            using var stream = new MemoryStream();
            await file.CopyToAsync(stream);
            var binaryObject = new BinaryObject(AbpSession.TenantId, stream.ToArray(), file.FileName);
            await _binaryObjectManager.SaveAsync(binaryObject);
            // The unit of work is saved before enqueuing, so binaryObject.Id is passed to the job
            // only after the object has been written.
            await CurrentUnitOfWork.SaveChangesAsync();

            // The job arguments carry the caller's tenant and user identity because the job runs
            // outside this request and its session.
            await _backgroundJobManager.EnqueueAsync<ImportUsersToExcelJob, ImportUsersFromExcelJobArgs>(new ImportUsersFromExcelJobArgs
            {
                TenantId = AbpSession.TenantId,
                BinaryObjectId = binaryObject.Id,
                User = AbpSession.ToUserIdentifier()
            });
        }

        [HttpGet]
        public FileDto ExportExample()
        {
            return _userListExcelExporter.ExportExample();
        }

        [HttpGet]
        public async Task<FileDto> ExportToFile()
        {
            var users = new List<UserListDto>();
            // Users are loaded by a single ordered query, and then GetRolesAsync is called once
            // per user inside the loop; for 50 users that is one list query plus 50 role lookups.
            foreach (var user in await _userManager.Users.OrderBy(u => u.UserName).ToListAsync())
            {
                // Each user is copied field by field into a UserListDto, and its role names become
                // UserListRoleDto entries; a user with no roles gets an empty Roles list.
                users.Add(new UserListDto
                {
                    Id = user.Id,
                    Name = user.Name,
                    Surname = user.Surname,
                    UserName = user.UserName,
                    EmailAddress = user.EmailAddress,
                    PhoneNumber = user.PhoneNumber,
                    IsActive = user.IsActive,
                    Roles = (await _userManager.GetRolesAsync(user)).Select(r => new UserListRoleDto { RoleName = r }).ToList()
                });
            }

            return _userListExcelExporter.ExportToFile(users);
        }
    }
}
