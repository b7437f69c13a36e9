/*
 * Describes a file for transfer: its names, type, a token and its contents, with the contents kept
 * out of JSON output. Each constructor fills a different subset, and only those taking a file type
 * draw a new token.
 */
using System;
using System.Text.Json.Serialization;

namespace Peltafen.Compliance.Dto
{
    public class FileDto
    {
        public FileDto()
        {
        }

        public FileDto(string fileName, string fileType)
        {
            FileName = fileName;
            FileType = fileType;
            // A fresh GUID in the N format, 32 hex digits with no hyphens, so each such instance
            // gets its own token.
            FileToken = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// FileType and FileToken stay null with this constructor.
        /// </summary>
        public FileDto(string fileName, byte[] fileContent)
        {
            FileName = fileName;
            FileContent = fileContent;
        }

        /// <summary>
        /// Chains to the name-and-type constructor first, so this one also gets a new token.
        /// </summary>
        public FileDto(string name, string fileName, string fileType, byte[] fileContent)
            : this(fileName, fileType)
        {
            Name = name;
            FileContent = fileContent;
        }

        public string Name { get; set; }

        public string FileName { get; set; }

        public string FileType { get; set; }

        public string FileToken { get; set; }

        /// <summary>
        /// System.Text.Json skips this property, so JSON it writes never includes the contents.
        /// </summary>
        [JsonIgnore]
        public byte[] FileContent { get; set; }

        public static class MimeTypes
        {
            public const string MicrosoftExcelXlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

            public const string ApplicationPdf = "application/pdf";

            public const string ApplicationJson = "application/json";
        }
    }
}
