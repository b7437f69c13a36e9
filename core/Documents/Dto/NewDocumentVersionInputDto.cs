namespace Peltafen.Compliance.Documents.Dto
{
    public class NewDocumentVersionInputDto
    {
        /// <summary>
        /// The id of a version of the document.
        /// </summary>
        public long DocNumber { get; set; }
    }
}
