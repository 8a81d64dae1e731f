/*
 * Lists mix-in states; MixInActive is an alias sharing iPhoneMixIn's value.
 */
namespace Model
{
    public enum HIMixInState
    {
        NoMixIn,
        iPhoneMixIn,
        BTBMixIn,
        MixInActive = iPhoneMixIn,
        MixInActivating
    }
}
