using System;
using Abp.Timing;

namespace Peltafen.Compliance
{
    public static class DateUtils
    {
        private static readonly TimeZoneInfo BrazilTimeZone = TimeZoneInfo.FindSystemTimeZoneById("America/Sao_Paulo");

        /// <summary>
        /// The time now in Brasília (the due dates of the workflow jobs are counted in it).
        /// </summary>
        public static DateTime GetCurrentBrazilTime()
        {
            return TimeZoneInfo.ConvertTimeFromUtc(Clock.Now.ToUniversalTime(), BrazilTimeZone);
        }
    }
}
