namespace Unity_Lite_Service
{
    /// <summary>
    /// The service's name for the common library's log, so that its own files and 002's reach
    /// different classes called Log.
    /// </summary>
    public class Log : Unity_Common_Lib.Log
    {
    }
}
