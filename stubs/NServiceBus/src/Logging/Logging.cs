// Stand-in for NServiceBus 5.x logging (NServiceBus.Logging) and NServiceBus.NLog's NLogFactory: bus logs forwarded to NLog.
using System;

namespace NServiceBus.Logging
{
    public interface ILog
    {
        void DebugFormat(string format, params object[] args);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }

    public interface ILoggerFactory
    {
        ILog GetLogger(string name);
    }

    public abstract class LoggingFactoryDefinition
    {
        protected internal abstract ILoggerFactory GetLoggingFactory();
    }

    public static class LogManager
    {
        private static ILoggerFactory _factory = new NLogFactory().GetLoggingFactory();

        public static T Use<T>() where T : LoggingFactoryDefinition, new()
        {
            var definition = new T();
            _factory = definition.GetLoggingFactory();
            return definition;
        }

        public static ILog GetLogger(Type type)
        {
            return GetLogger(type.FullName);
        }

        public static ILog GetLogger(string name)
        {
            return _factory.GetLogger(name);
        }
    }
}

namespace NServiceBus
{
    using NServiceBus.Logging;

    public class NLogFactory : LoggingFactoryDefinition
    {
        protected internal override ILoggerFactory GetLoggingFactory()
        {
            return new Factory();
        }

        private class Factory : ILoggerFactory
        {
            public ILog GetLogger(string name)
            {
                return new Log(NLog.LogManager.GetLogger(name));
            }
        }

        private class Log : ILog
        {
            private readonly NLog.Logger _logger;

            public Log(NLog.Logger logger)
            {
                _logger = logger;
            }

            public void DebugFormat(string format, params object[] args) => _logger.Debug(format, args);
            public void Info(string message) => _logger.Info(message);
            public void InfoFormat(string format, params object[] args) => _logger.Info(format, args);
            public void Warn(string message, Exception exception) => _logger.Warn(exception, message);
            public void WarnFormat(string format, params object[] args) => _logger.Warn(format, args);
            public void Error(string message) => _logger.Error(message);
            public void Error(string message, Exception exception) => _logger.Error(exception, message);
            public void ErrorFormat(string format, params object[] args) => _logger.Error(format, args);
        }
    }
}
