/*
 * Relative path that transducer payloads are posted to.
 */
namespace CyveZo.XPlatform.CloudAgentMobile.Transducer
{
    class TransducerEndPoints
    {
        internal const string Transducer = "tdc/api/transducer";
    }
}
