/*
 * Declares a callback type that receives a Token and returns nothing.
 */
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudAgentMobile
{
    public delegate void TokenChangedDelegate(Token token);
}
