namespace Peltafen.Compliance.Shared
{
    public class DocumentConsts
    {
        /// <summary>
        /// A reader's copy of a document: sent to the reader, then assessed once the reader's test is saved.
        /// </summary>
        public enum DocumentState
        {
            SENT,
            ASSESS
        }
    }
}
