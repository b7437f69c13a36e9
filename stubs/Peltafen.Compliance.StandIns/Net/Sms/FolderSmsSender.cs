// Stand-in for the SMS gateway: each message is written as a text file (number, blank line, text) into the
// folder of the setting App.StandIns.SmsFolder.
using System;
using System.IO;
using System.Threading.Tasks;
using Abp.Configuration;
using Abp.Dependency;

namespace Peltafen.Compliance.Net.Sms
{
    public class FolderSmsSender : ISmsSender, ITransientDependency
    {
        private readonly ISettingManager _settingManager;

        public FolderSmsSender(ISettingManager settingManager)
        {
            _settingManager = settingManager;
        }

        public async Task SendAsync(string number, string message)
        {
            var folder = await _settingManager.GetSettingValueAsync(StandInSettingProvider.SmsFolder);
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".txt"), number + "\n\n" + message);
        }
    }
}
