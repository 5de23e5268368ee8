/*
 * Passes every logging call unchanged to the wrapped log4net logger. Callers check a level flag
 * before they build a costly message, then call the matching method.
 */
using System;
using log4net;

namespace dradaria.agent.framework
{
    /// <summary>
    /// The agent's logger: a thin wrapper over a log4net logger.
    /// </summary>
    public class AgentLog
    {
        /// <summary>
        /// Every member calls through this field, and the constructor does not check it, so a null
        /// logger fails only when it is first used.
        /// </summary>
        private readonly ILog m_log;

        public AgentLog(ILog log)
        {
            m_log = log;
        }

        /// <summary>
        /// The level checks let helpers such as the download and copy routines skip formatting when
        /// debug output is off.
        /// </summary>
        public bool IsDebugEnabled { get { return m_log.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return m_log.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return m_log.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return m_log.IsErrorEnabled; } }

        public void Debug(string message) { m_log.Debug(message); }
        /// <summary>
        /// Placeholders follow String.Format rules ({0}, {1}, and so on), and log4net expands them
        /// only when the level is enabled.
        /// </summary>
        public void DebugFormat(string format, params object[] args) { m_log.DebugFormat(format, args); }
        public void Info(string message) { m_log.Info(message); }
        public void InfoFormat(string format, params object[] args) { m_log.InfoFormat(format, args); }
        public void Warn(string message) { m_log.Warn(message); }
        public void Warn(string message, Exception e) { m_log.Warn(message, e); }
        public void WarnFormat(string format, params object[] args) { m_log.WarnFormat(format, args); }
        public void Error(string message) { m_log.Error(message); }
        public void Error(string message, Exception e) { m_log.Error(message, e); }
        public void ErrorFormat(string format, params object[] args) { m_log.ErrorFormat(format, args); }
    }
}
