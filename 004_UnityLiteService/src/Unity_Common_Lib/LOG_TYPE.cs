namespace Unity_Common_Lib
{
    /// <summary>
    /// Outcome of a command. SUCCES and OPERATION_SUCCESS are SUCCESS under other names, and
    /// OPERATION_FAILURE is FAIL, so one result passes every test the callers make.
    /// </summary>
    public enum LOG_TYPE
    {
        INFO,
        WARNING,
        ERROR,
        SUCCESS,
        FAIL,
        SUCCES = SUCCESS,
        OPERATION_SUCCESS = SUCCESS,
        OPERATION_FAILURE = FAIL
    }

    public delegate void LogDelegate(string message, LOG_TYPE type);
}
