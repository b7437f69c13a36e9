/*
 * Maps a stored plain-text import configuration and its columns back to the edit input and column
 * mappings. Members whose names differ are mapped explicitly. Id, IsRecurrent and
 * ColumnNameOptions are ignored, so this map leaves them at their defaults. Each column's option
 * mappings are rebuilt as plain input/output pairs.
 */
using System.Linq;
using AutoMapper;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// A stored plain-text model back into the input that edits it.
    /// </summary>
    public class ImportConfigurationMapProfile : Profile
    {
        public ImportConfigurationMapProfile()
        {
            CreateMap<ImportConfigurationBaseModel, PlainTextImportConfigurationEditInput>()
                .ForMember(d => d.RepositoryName, o => o.MapFrom(s => s.Repository))
                .ForMember(d => d.HasHeader, o => o.MapFrom(s => s.IgnoreHeader))
                .ForMember(d => d.NumHeaderRows, o => o.MapFrom(s => s.ImportOptions.NumHeaderRows))
                .ForMember(d => d.NumDataRows, o => o.MapFrom(s => s.ImportOptions.NumDataRows))
                .ForMember(d => d.Delimiter, o => o.MapFrom(s => s.ImportOptions.Delimiter.ToString()))
                .ForMember(d => d.FileFormat, o => o.MapFrom(s => s.ImportOptions.FileFormat))
                .ForMember(d => d.ColumnMappings, o => o.MapFrom(s => s.Columns))
                .ForMember(d => d.ColumnNameOptions, o => o.Ignore())
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.IsRecurrent, o => o.Ignore());
            // Each stored option mapping becomes a new OptionInputPair carrying only its input and
            // output values. The other column members map by matching names.
            CreateMap<PlainTextColumnModel, PlainTextColumnMapping>()
                .ForMember(d => d.OptionMappings, o => o.MapFrom(s => s.OptionMappings.Select(m => new OptionInputPair { InputValue = m.InputValue, OutputValue = m.OutputValue })));
        }
    }
}
