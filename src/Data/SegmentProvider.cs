/*
 * Abstract base for segment providers: subclasses give a caption and look up one segment or all
 * segments per tenant, and the base supplies localized strings.
 */
using Abp.Application.Features;
using Abp.Configuration;
using Abp.Dependency;
using Abp.Localization;
using Peltafen.Compliance.Data.Segments;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peltafen.Compliance.Data
{
    public abstract partial class SegmentProvider : ISegmentProvider
    {
        public IFeatureChecker FeatureChecker { get; set; }
        public ILocalizationManager LocalizationManager { get; set; }
        public string LocalizationSourceName { get; set; }
        public ISettingManager SettingManager { get; set; }
        public abstract string Caption { get; }

        protected string L(string name)
        {
            // Throws ArgumentNullException when LocalizationSourceName is unset.
            return LocalizationManager.GetSource(LocalizationSourceName ?? throw new ArgumentNullException("LocalizationSourceName")).GetString(name);
        }

        public abstract Task<Segment> GetSegmentAsync(int? tenantId, string name);

        public abstract Task<IEnumerable<Segment>> GetSegmentsAsync(int? tenantId);
    }
}
