using Abp.Application.Editions;

namespace Peltafen.Compliance.Editions
{
    /// <summary>
    /// An edition with a price; one without a monthly price is free.
    /// </summary>
    public class SubscribableEdition : Edition
    {
        public virtual decimal? MonthlyPrice { get; set; }

        /// <summary>
        /// Days a tenant keeps the edition after its subscription ends.
        /// </summary>
        public virtual int? WaitingDayAfterExpire { get; set; }

        public override bool IsFree => !MonthlyPrice.HasValue;
    }
}
