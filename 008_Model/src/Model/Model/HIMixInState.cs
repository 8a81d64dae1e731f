namespace Model
{
    public enum HIMixInState
    {
        NoMixIn,
        iPhoneMixIn,
        BTBMixIn
    }
}
