// Stand-in settings: the folders where the mail, SMS and document management stand-ins leave what they are sent.
using System;
using System.Collections.Generic;
using System.IO;
using Abp.Configuration;

namespace Peltafen.Compliance.Net
{
    public class StandInSettingProvider : SettingProvider
    {
        public const string MailFolder = "App.StandIns.MailFolder";
        public const string SmsFolder = "App.StandIns.SmsFolder";
        public const string DmsFolder = "App.StandIns.DmsFolder";

        public override IEnumerable<SettingDefinition> GetSettingDefinitions(SettingDefinitionProviderContext context)
        {
            return new[]
            {
                new SettingDefinition(MailFolder, Path.Combine(AppContext.BaseDirectory, "App_Data", "Mails")),
                new SettingDefinition(SmsFolder, Path.Combine(AppContext.BaseDirectory, "App_Data", "Sms")),
                new SettingDefinition(DmsFolder, Path.Combine(AppContext.BaseDirectory, "App_Data", "Dms"))
            };
        }
    }
}
