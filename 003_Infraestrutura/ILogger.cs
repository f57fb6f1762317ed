/*
 * Logging contract implemented by Logger, whose info arguments must be TipoInfoLogger values.
 */
using System;

namespace Infraestrutura
{
    public interface ILogger
    {
        void LogError(Exception exception);
        void LogInfo(string informacao, Enum info);
        void LoginfoLog(string informacao, Enum info);
        void LogWarning(string informacao, string source = null);
    }
}
