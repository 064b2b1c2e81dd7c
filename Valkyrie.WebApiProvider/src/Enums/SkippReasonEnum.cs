/*
 * Reasons a file was skipped; Skipped is 0, so default(SkippReasonEnum) is Skipped.
 */
namespace Valkyrie.WebApiProvider.Enums
{
    public enum SkippReasonEnum
    {
        Skipped = default,
        Cancelled,
        FileNotFound,
        WebException,
        Failed,
        WaitNextInterval,
        UserNameIsInvalid
    }
}
