namespace Peltafen.Compliance.Dto
{
    public static class FileDtoConsts
    {
        /// <summary>
        /// The folder the web host keeps uploaded files in, as the document management server is told.
        /// </summary>
        public const string WebUploadFolder = "wwwroot/Uploads";
    }

    public static class TypeFileConst
    {
        public const string UnknownMimeTypes = "application/octet-stream";
    }
}
