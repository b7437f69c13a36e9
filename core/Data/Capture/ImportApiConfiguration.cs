/*
 * The settings of an API import as edited: the source address, the authentication JSON, the paging
 * path, and how rows are found and flattened.
 */
namespace Peltafen.Compliance.Data.Capture
{
    public class ImportApiConfiguration
    {
        public string BaseUrl { get; set; }

        public string AuthenticationJson { get; set; }

        public string ContentType { get; set; }

        public string PagingPath { get; set; }

        public ApiImportListType ListType { get; set; }

        public string ListPath { get; set; }

        public string FlattenDelimiter { get; set; }
    }
}
