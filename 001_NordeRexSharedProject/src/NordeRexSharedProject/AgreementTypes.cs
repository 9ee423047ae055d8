/*
 * Names the kinds of agreement; push notifications are 0.
 */
namespace NordeRexSharedProject
{
    public enum AgreementTypes
    {
        push_notification = 0,
    }
}
