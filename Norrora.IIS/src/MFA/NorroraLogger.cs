/*
 * Forwards SDK request log messages to log4net at Debug level, through a replaceable ILog that
 * defaults to this type's logger.
 */
using log4net;
using Norrora.Sdk.Core.Logging;
using System;

namespace Norrora.IIS.MFA
{
    /// <summary>
    /// Https requests logging into log4net
    /// </summary>
    public class NorroraLogger : INorroraLogger
    {
        public ILog Logger { get; set; } = LogManager.GetLogger(typeof(NorroraLogger));

        public void log(String message)
        {
            this.Logger.Debug(message);
        }
    }
}
