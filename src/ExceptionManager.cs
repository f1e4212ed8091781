using Assets.Scripts;
using UnityEngine;


// The purpose of this script is to take yet unhandled exceptions and turn them into test errors
public class ExceptionManager : MonoBehaviour
{
    void Awake()
    {
        // Handlers run for every log message; only exceptions are forwarded as failed asserts.
        Application.logMessageReceived += HandleException;
        // Kept across scene loads so that the subscription stays alive.
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleException;
    }

    void HandleException(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
        {
            LogHandler.Assert(false, $"Unhandled Exeption: {logString} trace: {stackTrace}");
        }
    }
}
