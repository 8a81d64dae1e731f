namespace Model
{
    /// <summary>
    /// The state of the user's consents, as a consent context reports it.
    /// </summary>
    public interface IConsentState
    {
    }
}
