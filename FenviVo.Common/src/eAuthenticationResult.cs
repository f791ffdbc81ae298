/*
 * Login outcome: success, or which credential was rejected.
 */
namespace FenviVo.Common
{
    public enum eAuthenticationResult { rOk, rInvalidLogin, rInvalidPassword, rInvalidStationIdentifier }
}
