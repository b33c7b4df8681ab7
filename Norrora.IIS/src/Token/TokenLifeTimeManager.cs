/*
 * Stamps new tokens with the local time as yyyyMMddHHmmss. A stamp counts as valid while its age
 * does not exceed TokenLifeTimeInSeconds, which defaults to eight hours.
 */
using System;
using System.Globalization;
using log4net;

namespace Norrora.IIS.Token
{
    public class TokenLifeTimeManager : ITokenLifeTimeManager
    {
        private static ILog log = LogManager.GetLogger(typeof(TokenLifeTimeManager));

        private string timeFormat = "yyyyMMddHHmmss";

        public long TokenLifeTimeInSeconds { get; set; } = (long) new TimeSpan(8,0,0).TotalSeconds;

        public virtual string getForNewCookie()
        {
            return DateTime.Now.ToString(timeFormat);
        }

        public virtual bool isValid(string input)
        {
            try
            {
                DateTime dt = DateTime.ParseExact(input, timeFormat, CultureInfo.InvariantCulture);
                TimeSpan timespan = DateTime.Now.Subtract(dt);
                
                // The bound is inclusive: with the default 28800 seconds, a stamp exactly 28800 s
                // old passes and one 28801 s old fails. A stamp in the future has a negative age
                // and passes.
                return TokenLifeTimeInSeconds >= timespan.TotalSeconds;
                
            }
            catch (Exception e)
            {
                log.Debug("Exception occurred, while trying to check time: '" + input + "'", e);
                return false;
            }
        }
    }
}
