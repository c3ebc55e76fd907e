/*
 * Writes text messages, each prefixed with an optional token, either to a
 * Microsoft.Extensions.Logging ILogger or to a plain string callback. Which constructor is used
 * decides the target for the object's whole lifetime. Every level method checks for the logger
 * first and otherwise falls back to the callback.
 */
using Microsoft.Extensions.Logging;
using System;

namespace LanvaTro.Common.Metrics
{
    public class MetricLogger
    {
        private readonly ILogger _log;
        private readonly Action<string> _loggerAction;
        private readonly string _token;

        /// <summary>
        /// With this constructor _loggerAction stays null, so every message goes through the
        /// logger.
        /// </summary>
        public MetricLogger(string pToken, ILogger pLogger)
        {
            _token = pToken;
            _log = pLogger;
        }

        /// <summary>
        /// With this constructor _log stays null, so every level ends up in the same callback and
        /// the level is not passed to it.
        /// </summary>
        public MetricLogger(string pToken, Action<string> loggerAction)
        {
            _loggerAction = loggerAction;
            _token = pToken;
        }

        public void Debug(string pText)
        {
            if(_log.IsNotNull())
            {
                _log.LogDebug(GetLogMessage(pText));
            }
            else
            {
                _loggerAction(GetLogMessage(pText));
            }
        }

        public void Error(string pText)
        {
            if (_log.IsNotNull())
            {
                _log.LogError(GetLogMessage(pText));
            }
            else
            {
                _loggerAction(GetLogMessage(pText));
            }
            
        }

        /// <summary>
        /// On the callback path the exception is not passed on; only the prefixed text reaches the
        /// callback.
        /// </summary>
        public void Error(string pText, Exception ex)
        {
            if (_log.IsNotNull())
            {
                _log.LogError(ex, GetLogMessage(pText));
            }
            else
            {
                _loggerAction(GetLogMessage(pText));
            }
        }

        public void Info(string pText)
        {
            if (_log.IsNotNull())
            {
                _log.LogInformation(GetLogMessage(pText));
            }
            else
            {
                _loggerAction(GetLogMessage(pText));
            }
        }

        /// <summary>
        /// For example, token "Db" and text "Load" give "Db: Load". A null or empty token returns
        /// the text unchanged.
        /// </summary>
        private string GetLogMessage(string pText)
        {
            if (!string.IsNullOrEmpty(_token))
            {
                return $"{_token}: {pText}";
            }

            return $"{pText}";
        }
    }
}
