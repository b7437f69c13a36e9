namespace Peltafen.Compliance.RiskMatrix
{
    public partial class RiskAssessmentJobLauncher
    {
        /// <summary>
        /// The changes of a customer's or supplier's data that ask for its assessment.
        /// </summary>
        public const string CHANGE_eba_customer = "CHANGE_eba_customer";

        public const string CHANGE_eba_supplier = "CHANGE_eba_supplier";
    }
}
