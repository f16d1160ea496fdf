/*
 * Contract for a log sink that reports whether it is ready and accepts messages or exceptions
 * tagged with the caller's member name and line.
 */
using System;

namespace QualeVel;

public interface IRuntimeLogger
{
    bool IsReady { get; }
    
    void LogError(Exception ex, string memberName, int lineNumber);

    void Log(string logMsg, string memberName, int lineNumber);
}
