namespace Peltafen.Compliance.Data.Dtos
{
    public class GetDataSetsInput
    {
        /// <summary>
        /// Class names of the segmented info services to ask; null asks every one.
        /// </summary>
        public string[] services { get; set; }
    }
}
