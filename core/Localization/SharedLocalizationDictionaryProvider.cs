/*
 * Wraps another dictionary provider so that a source registered under one name loads the
 * dictionaries of a different source name. Everything except initialization passes straight
 * through to the wrapped provider.
 */
using System.Collections.Generic;
using Abp.Localization.Dictionaries;

namespace Peltafen.Compliance.Localization
{
    /// <summary>
    /// The dictionaries of another source, for a source that is that source under another name.
    /// </summary>
    public class SharedLocalizationDictionaryProvider : ILocalizationDictionaryProvider
    {
        private readonly ILocalizationDictionaryProvider _provider;
        private readonly string _sharedSourceName;

        public SharedLocalizationDictionaryProvider(ILocalizationDictionaryProvider provider, string sharedSourceName)
        {
            _provider = provider;
            _sharedSourceName = sharedSourceName;
        }

        public ILocalizationDictionary DefaultDictionary => _provider.DefaultDictionary;

        public IDictionary<string, ILocalizationDictionary> Dictionaries => _provider.Dictionaries;

        public void Initialize(string sourceName)
        {
            // The given source name is ignored. The wrapped provider always loads the shared
            // source's files, and that is what makes the alias read the same texts.
            _provider.Initialize(_sharedSourceName);
        }

        public void Extend(ILocalizationDictionary dictionary)
        {
            // Extensions go into the wrapped provider's dictionaries, so they apply to the shared
            // texts.
            _provider.Extend(dictionary);
        }
    }
}
