/*
 * Accepts every timestamp, including unparsable ones. It still inherits the timestamp written into
 * new tokens.
 */
using log4net;

namespace Norrora.IIS.Token
{
    public class AlwaysValidTokenLifeTimeManager : TokenLifeTimeManager
    {
        private static ILog log = LogManager.GetLogger(typeof(AlwaysValidTokenLifeTimeManager));

        public override bool isValid(string input)
        {
            log.Debug("Norrora cookie lifetime is not limited");
            return true;
        }
    }
}
