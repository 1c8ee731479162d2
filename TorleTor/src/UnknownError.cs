/*
 * Memberless exceptions that CheckIsValidRecord throws for reply codes 3, 1 and 2.
 */
namespace TorleTor
{
    public class UnknownError : AccessControlException
    {
    }

    public class ParityError : AccessControlException
    {
    }

    public class CheckSumError : AccessControlException
    {
    }
}
