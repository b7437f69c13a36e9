/*
 * Builds a notification text by formatting the localized NewDocumentBy string, with created as
 * placeholder 0 and edited as placeholder 1.
 */
using System;
using Abp.Localization;

namespace Peltafen.Compliance.Documents
{
    public static class NotificationText
    {
        public static string New_Document_by(DateTime created, DateTime edited)
        {
            return string.Format(LocalizationHelper.GetString(ComplianceConsts.LocalizationSourceName, "NewDocumentBy"), created, edited);
        }
    }
}
