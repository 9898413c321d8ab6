/*
 * Names eight form states as int values numbered from zero.
 */
namespace EvdeVel
{
    public enum FormState : int
    {
        Normal,
        SLMFailure,
        SLMSucceed,
        Loading,
        SpiderReady,
        RegistrationDone,
        SpiderError,
        SpiderFailure,
    }
}
