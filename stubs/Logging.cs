// Stand-in for the ProjectBase logging library, which can't be had here: logs to the console.
using System;
using ProjectBase.Logging;

namespace ProjectBase.Logging
{
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
    }
}

namespace ProjectBase.Tools.Logging
{
    public class ConsoleLogger : ILogger
    {
        private readonly string _name;

        public ConsoleLogger(Type type)
        {
            _name = type.Name;
        }

        public void LogInfo(string message)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} INFO {1}: {2}", DateTime.Now, _name, message);
        }

        public void LogError(string message)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} ERROR {1}: {2}", DateTime.Now, _name, message);
        }
    }

    public class LoggerFactory
    {
        public ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type);
        }
    }
}

namespace ProjectBase.Tools.Logging.Wrapper
{
    public static class LoggerHelper
    {
        public static readonly ProjectBase.Tools.Logging.LoggerFactory LoggerFactory = new ProjectBase.Tools.Logging.LoggerFactory();
    }
}

namespace ProjectBase.Tools.Logging.BitFactory
{
    public class BitFactoryLoggerAdapter : ILogger
    {
        private readonly ILogger _logger;

        public BitFactoryLoggerAdapter(ILogger logger)
        {
            _logger = logger;
        }

        public void LogInfo(string message)
        {
            _logger.LogInfo(message);
        }

        public void LogError(string message)
        {
            _logger.LogError(message);
        }
    }
}
