/*
 * Registers English as the default language and adds the localization sources, all read from XML
 * files embedded under one resource namespace of this assembly. The main source loads its own
 * files. The application-name source and each name in SourceFiles.Source.All reuse the main
 * source's files through SharedLocalizationDictionaryProvider, so every source answers with the
 * same texts.
 */
using Abp.Configuration.Startup;
using Abp.Localization;
using Abp.Localization.Dictionaries;
using Abp.Localization.Dictionaries.Xml;
using Abp.Reflection.Extensions;

namespace Peltafen.Compliance.Localization
{
    public static class ComplianceLocalizationConfigurer
    {
        public static void Configure(ILocalizationConfiguration localizationConfiguration)
        {
            localizationConfiguration.Languages.Add(new LanguageInfo("en", "English", isDefault: true));
            localizationConfiguration.Sources.Add(
                new DictionaryBasedLocalizationSource(
                    ComplianceConsts.LocalizationSourceName,
                    new XmlEmbeddedFileLocalizationDictionaryProvider(
                        typeof(ComplianceLocalizationConfigurer).GetAssembly(),
                        "Peltafen.Compliance.Localization.SourceFiles")));
            // A new provider is built for each source, and each one is pointed at the main
            // source's name.
            localizationConfiguration.Sources.Add(
                new DictionaryBasedLocalizationSource(
                    ComplianceConsts.ApplicationName,
                    new SharedLocalizationDictionaryProvider(
                        new XmlEmbeddedFileLocalizationDictionaryProvider(
                            typeof(ComplianceLocalizationConfigurer).GetAssembly(),
                            "Peltafen.Compliance.Localization.SourceFiles"),
                        ComplianceConsts.LocalizationSourceName)));
            // Listing a name in SourceFiles.Source.All is enough to give that source the shared
            // texts.
            foreach (var source in SourceFiles.Source.All)
            {
                localizationConfiguration.Sources.Add(
                    new DictionaryBasedLocalizationSource(
                        source,
                        new SharedLocalizationDictionaryProvider(
                            new XmlEmbeddedFileLocalizationDictionaryProvider(
                                typeof(ComplianceLocalizationConfigurer).GetAssembly(),
                                "Peltafen.Compliance.Localization.SourceFiles"),
                            ComplianceConsts.LocalizationSourceName)));
            }
        }
    }
}
