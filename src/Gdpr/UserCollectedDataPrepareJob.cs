/*
 * Background job that gathers every data item held about one user, stores it as a single
 * downloadable binary object, and then notifies the user. Each registered
 * IUserCollectedDataProvider contributes FileDto entries. The job packs them into a zip, or into
 * one JSON document when the application's format setting asks for JSON. All of this runs in one
 * unit of work with the user's tenant in scope.
 */
#region using statements

using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Abp;
using Abp.BackgroundJobs;
using Abp.Dependency;
using Abp.Domain.Uow;
using Abp.Json;
using Abp.Timing;
using Abp.Zero.Configuration;
using Newtonsoft.Json;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Configuration;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.Notifications;
using Peltafen.Compliance.Storage;

#endregion

namespace Peltafen.Compliance.Gdpr
{
    public partial class UserCollectedDataPrepareJob : AsyncBackgroundJob<UserIdentifier>, ITransientDependency
    {
        /// <summary>
        /// Supplies the ambient unit of work that CurrentUnitOfWork refers to below.
        /// </summary>
        [UnitOfWork]
        public override async Task ExecuteAsync(UserIdentifier args)
        {
            using (CurrentUnitOfWork.SetTenantId(args.TenantId))
            {
                // The export format is read at application level, not per tenant or per user.
                var type = await _settingManager.GetSettingValueForApplicationAsync(AppSettings.Gdpr.CollectedDataFormat);

                // Disabling the MayHaveTenant filter lets providers read rows of both host and
                // tenants while the tenant scope above stays in place.
                using (CurrentUnitOfWork.DisableFilter(AbpDataFilters.MayHaveTenant))
                {
                    var collectedFiles = new List<FileDto>();
                    // Providers are resolved in a child scope so they are released once collection
                    // ends. Their files are kept in the order the providers were resolved.
                    using (var scope = _iocResolver.CreateScope())
                    {
                        var dataProviders = scope.ResolveAll<IUserCollectedDataProvider>();
                        foreach (var dataProvider in dataProviders)
                        {
                            collectedFiles.AddRange(await dataProvider.GetFiles(args));
                        }
                    }

                    string archiveName;
                    switch (type)
                    {
                        case ComplianceConsts.GdprDataCollectingDataTypeJson:
                            archiveName = "collected-data.json";
                            break;
                        default:
                            archiveName = "collected-data.zip";
                            break;
                    }

                    byte[] archiveBytes;
                    using (var zipStream = new MemoryStream())
                    {
                        // leaveOpen is true so zipStream survives the archive's disposal. The
                        // archive must be disposed before ToArray so that the zip's closing
                        // records are written.
                        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
                        {
                            foreach (var fileDto in collectedFiles)
                            {
                                var fileZipEntry = archive.CreateEntry(fileDto.FileName, CompressionLevel.Optimal);
                                using (var fileZipEntryStream = fileZipEntry.Open())
                                {
                                    fileZipEntryStream.Write(fileDto.FileContent, 0, fileDto.FileContent.Length);
                                }
                            }
                        }

                        archiveBytes = zipStream.ToArray();
                    }

                    // For JSON, the bytes are replaced by the serialized FileDto list. Newtonsoft
                    // writes each FileContent byte array as a base64 string.
                    if (type == ComplianceConsts.GdprDataCollectingDataTypeJson)
                    {
                        archiveBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(collectedFiles));
                    }

                    // The result is stored under the user's tenant, and its Id is sent with the
                    // notification so the user can fetch the file.
                    var binaryObject = new BinaryObject(args.TenantId, archiveBytes, archiveName);
                    await _binaryObjectManager.SaveAsync(binaryObject);
                    await _appNotifier.GdprDataPrepared(args, binaryObject.Id);
                }
            }
        }
    }
}
