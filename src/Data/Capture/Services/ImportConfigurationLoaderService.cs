/*
 * Checks a plain-text import configuration against its repository before an import is accepted. It
 * converts the configuration, returns it with the repository and the repository's column options
 * through the out parameters, then for delimited files checks each active column's mapping and
 * each option set's mappings. A failed check throws a ConfigurationException whose text is the
 * localized validation message formatted with the repository, the item and the reason.
 * Fixed-length configurations pass unchecked with true, and any other configuration type returns
 * false without throwing.
 */
using Abp.Dependency;
using Abp.Domain.Repositories;
using Abp.Domain.Services;
using Abp.Domain.Uow;
using Abp.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Peltafen.Compliance.Agent;
using Peltafen.Compliance.Errors;
using Peltafen.Compliance.Storage;
using Microsoft.EntityFrameworkCore;

namespace Peltafen.Compliance.Data.Capture.Services
{
    [MultiTenancySide(Abp.MultiTenancy.MultiTenancySides.Tenant)]
    public partial class ImportConfigurationLoaderService
    {
        public bool LoadAndValidatePlainTextImportConfigurationAndRepository(ImportConfiguration importConfiguration,
            out PlainTextImportConfiguration configuration, out Repository repository,
            out IEnumerable<RepositoryColumnOptions> repositoryColumnsOptions)
        {
            configuration = importConfiguration.ToPlainTextConfiguration();
            repository = importConfiguration.Repository;

            // The out values are set before any check, so they hold data even when a later check
            // throws.
            repositoryColumnsOptions = repository.GetRepositoryColumnsOptions();
            // Only active columns are checked, so an inactive mandatory column needs no mapping.
            var repositoryColumns = repository.RepositoryColumns.Where(c => c.IsActive).ToList();

            // Used as a format string with three arguments: the repository, the item checked and
            // the reason.
            var message = dataPluginDLC.LocalizationSource.GetString("DataImportProcess.ValidationMessage");

            if (configuration.ConfigurationType == ConfigurationType.PlainTextDelimiters)
            {
                foreach (var col in repositoryColumns)
                {
                    // column mapping
                    var map = configuration.ColumnMappings.FirstOrDefault(x => x.RepositoryColumnId == col.Id);

                    if (map != null)
                    {
                        // A default is checked only when set, e.g. "abc" as default of a column
                        // whose type Converters.Convert cannot turn it into stops validation.
                        if (map.DefaultValue != null && !Converters.Convert(col.Type, map.DefaultValue, out _))
                        {
                            throw new ConfigurationException(string.Format(message, 
                                $"Repository '{importConfiguration.Repository.Name}'", 
                                $"Column mapping for '{col.Name}'", 
                                $"Cannot convert Default Value '{map.DefaultValue}' to '{col.Type}'"));
                        }

                        // A mandatory column mapped without an ordinal index fails even when it
                        // has a default value.
                        if (col.IsMandatory && map.OrdinalIndex == null)
                        {
                            throw new ConfigurationException(string.Format(message,
                                $"Repository '{importConfiguration.Repository.Name}'",
                                $"column '{col.Name}'",
                                $"column is mandatory"));
                        }
                    }
                    else if (col.IsMandatory)
                    {
                        throw new ConfigurationException(string.Format(message,
                            $"Repository '{importConfiguration.Repository.Name}'",
                           $"column '{col.Name}'",
                           $"mandatory column is missing in mapping configuration"));
                    }
                }

                // option mapping
                if (repositoryColumnsOptions == null || !repositoryColumnsOptions.Any(x => x.Options.Count > 0))
                {
                    if (configuration.OptionMappings != null && configuration.OptionMappings.Count > 0)
                    {
                        throw new ConfigurationException(string.Format(message,
                            $"Repository '{importConfiguration.Repository.Name}'",
                           $"option mapping",
                           $"mapping not required"));
                    }
                }

                else
                {
                    int key;

                    foreach (var opt in repositoryColumnsOptions.Where(x => x.Options.Count > 0))
                    {
                        // A mapping counts only if it is of Repository type, targets this column
                        // and names one of this column's option ids; the query is deferred and
                        // runs again at each Count and Any below.
                        var validMappings = configuration.OptionMappings.Where(x => x.OptionMappingType == OptionMappingType.Repository 
                          && x.RepositoryColumnId == opt.RepositoryColumnsId && opt.Options.Any(o => o.Id == x.RepositoryColumnOptionId));

                        // No valid mapping is an error only for a mandatory column; otherwise the
                        // column is skipped.
                        if (validMappings.Count() == 0)
                        {
                            if (opt.RepositoryColumnsIsMandatory)
                            {
                                throw new ConfigurationException(string.Format(message,
                                    $"Repository '{importConfiguration.Repository.Name}'",
                                   $"for column '{opt.RepositoryColumnsName}'",
                                   $"mandatory mapping is missing"));
                            }

                            continue;
                        }

                        // One Integer option puts the whole column in the integer branch: every
                        // key must parse as int and there must be at least as many keys as Integer
                        // options, e.g. three Integer options with keys "1" and "2" give 2 < 3, so
                        // the mappings are incomplete.
                        if (opt.Options.Any(x => x.Type == Peltafen.Compliance.Data.RepositoryColumnTypes.Integer))
                        {
                            if (validMappings.Any(x => !int.TryParse(x.MappingKey, out key)))
                            {
                                throw new ConfigurationException(string.Format(message,
                                    $"Repository '{importConfiguration.Repository.Name}'",
                                   $"for column '{opt.RepositoryColumnsName}'",
                                   $"mapping key is not Integer"));
                            }

                            // The check above already made every key parse, so this count equals
                            // the number of valid mappings.
                            if (validMappings.Count(x => int.TryParse(x.MappingKey, out key)) < opt.Options.Count(x => x.Type == Peltafen.Compliance.Data.RepositoryColumnTypes.Integer))
                            {
                                throw new ConfigurationException(string.Format(message,
                                    $"Repository '{importConfiguration.Repository.Name}'",
                                   $"for column '{opt.RepositoryColumnsName}'",
                                   $"mappings are incomplete"));
                            }
                        }
                        else
                        {
                            // Otherwise every key must convert to String through
                            // Converters.Convert.
                            if (validMappings.Any(x => !Converters.Convert(RepositoryColumnTypes.String, x.MappingKey, out _)))
                            {
                                throw new ConfigurationException(string.Format(message,
                                   $"Repository '{importConfiguration.Repository.Name}'",
                                  $"for column '{opt.RepositoryColumnsName}'",
                                  $"mapping key is not String"));
                            }

                            // E.g. four String options with three valid mappings fail as
                            // incomplete.
                            if (validMappings.Count() < opt.Options.Count(x => x.Type == Peltafen.Compliance.Data.RepositoryColumnTypes.String))
                            {
                                throw new ConfigurationException(string.Format(message,
                                    $"Repository '{importConfiguration.Repository.Name}'",
                                   $"for column '{opt.RepositoryColumnsName}'",
                                   $"mappings are incomplete"));
                            }
                        }
                    }
                }

                message = dataPluginDLC.LocalizationSource.GetString("DataImportProcess.LoadAndValidatePlainTextImportConfigurationAndRepository.Navisatend");

                return true;
            }
            else if (configuration.ConfigurationType == ConfigurationType.PlainTextFixedLength)
            {
                // Fixed-length configurations get no column or option checks here.
                message = dataPluginDLC.LocalizationSource.GetString("DataImportProcess.LoadAndValidatePlainTextImportConfigurationAndRepository.Importnayazn");

                return true;
            }
            else
            {
                // Other configuration types return false; callers that ignore the result go on as
                // if validation passed.
                return false;
            }
        }
    }
}
