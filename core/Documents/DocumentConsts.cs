namespace Peltafen.Compliance.Documents
{
    public class DocumentConsts
    {
        /// <summary>
        /// A WEB document's body is given with the definition; a FILE document's is uploaded afterwards.
        /// </summary>
        public enum DocumentType
        {
            WEB,
            FILE
        }

        /// <summary>
        /// Where a version stands: edited, sent to validation, validated or rejected, sent to publication, published.
        /// </summary>
        public enum DocumentDefinitionState
        {
            DRAFT,
            TO_VALIDATE,
            VALIDATED,
            REJECTED,
            TO_PUBLISH,
            PUBLISHED
        }
    }
}
