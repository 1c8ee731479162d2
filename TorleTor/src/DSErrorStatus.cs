/*
 * Error status codes: 0 means no error, 1 error mode, 2 port failure.
 */
namespace TorleTor
{
    public enum DSErrorStatus : int
    {
        NoErrorsDetected,
        RunningInTheErrorMode,
        EthernetPortFailure  
    }
}
