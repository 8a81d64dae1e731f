/*
 * Internal enum whose member order matches ProductInformationMicrophoneConfiguration, so S = 1
 * like Single.
 */
namespace Model
{
    enum MicrophoneConfigurationToken
    {
        None,
        S,
        D,
        T,
        Q
    }
}
