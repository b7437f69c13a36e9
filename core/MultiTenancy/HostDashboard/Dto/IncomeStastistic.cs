/*
 * One chart point: the period's start date and the amount summed within it.
 */
using System;

namespace Peltafen.Compliance.MultiTenancy.HostDashboard.Dto
{
    public class IncomeStastistic
    {
        public DateTime Date { get; set; }

        public decimal Amount { get; set; }
    }
}
