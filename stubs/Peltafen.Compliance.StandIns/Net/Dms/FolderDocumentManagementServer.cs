// Stand-in for the document management server (DMS): each file it is sent is written into the folder of the setting
// App.StandIns.DmsFolder, under <tenant id>/<DMS document type id>/<file name>, beside a <file name>.json with what
// came with it (the stored file's record and the file codes); a file is handed back by its name from the tenant's folder.
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Dependency;
using Newtonsoft.Json;
using Peltafen.Compliance.Core.AutoTasks.BackgroundJobs.StandardJobs.BackgroundWorks;

namespace Peltafen.Compliance.Net.Dms
{
    public class FolderDocumentManagementServer : IDocumentManagementServer, ITransientDependency
    {
        private readonly ISettingManager _settingManager;

        public FolderDocumentManagementServer(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task SendFileAsync(DMSFileSenderArgs file)
        {
            var folder = Path.Combine(await _settingManager.GetSettingValueAsync(StandInSettingProvider.DmsFolder), file.TenantId.ToString(), file.DmsDocumentTypeId.ToString());
            Directory.CreateDirectory(folder);
            await File.WriteAllBytesAsync(Path.Combine(folder, file.FileName), file.Content);
            await File.WriteAllTextAsync(Path.Combine(folder, file.FileName + ".json"), JsonConvert.SerializeObject(new { file.CustomerId, file.StoredFile, file.FileCodes, file.SourcePath, file.Length }, Formatting.Indented));
        }

        public async Task<(byte[] Content, string FileType)?> GetFileAsync(int tenantId, string fileName)
        {
            var folder = Path.Combine(await _settingManager.GetSettingValueAsync(StandInSettingProvider.DmsFolder), tenantId.ToString());
            var path = Directory.Exists(folder) && !string.IsNullOrEmpty(fileName) ? Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault() : null;
            if (path == null)
            {
                return null;
            }

            var sent = JsonConvert.DeserializeObject<DMSFileSenderArgs>(await File.ReadAllTextAsync(path + ".json"));
            return (await File.ReadAllBytesAsync(path), sent.StoredFile.FileType);
        }
    }
}
