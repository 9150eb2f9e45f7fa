/*
 * Routes Unity log messages to static events. Register subscribes HandleLog to
 * Application.logMessageReceived, and HandleLog sends errors and exceptions to the fatal or
 * exception event and asserts to the assertion event.
 */
using System;
using UnityEngine;

public class XLogHandler
{
    public static event Action<string, string> onException;
    public static event Action<string, string> onAssertionFailed;
    public static event Action<string, string> onFatalError;

    private static XLogHandler instance;

    /// <summary>
    /// Each call adds another subscription, so calling it twice handles every log twice.
    /// </summary>
    public static void Register()
    {
        Application.logMessageReceived += HandleLog;
    }

    private static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            int crashPos = logString.IndexOf("Exception");
            int fatalPos = logString.IndexOf("!!CRASH!!");

            string unityKeyWord = "InputField";
            // Errors that mention InputField in the message or stack trace fire no event.
            if (logString.IndexOf(unityKeyWord) >= 0)
                return;
            if (stackTrace.IndexOf(unityKeyWord) >= 0)
                return;
            // The crash marker wins, so a message containing both it and "Exception" raises only
            // onFatalError. Errors with neither are ignored.
            if (fatalPos >= 0)
            {
                if (onFatalError != null)
                {
                    onFatalError(logString, stackTrace);
                }
            }
            else if (crashPos >= 0)
            {
                if (onException != null)
                {
                    onException(logString, stackTrace);
                }
            }
        }
        // Asserts are not checked against the InputField filter.
        if (type == LogType.Assert)
        {
            if (onAssertionFailed != null)
            {
                onAssertionFailed(logString, stackTrace);
            }
        }
    }
}
