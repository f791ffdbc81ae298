/*
 * Error kinds: general, or authentication required.
 */
namespace FenviVo.Common
{
    public enum eErrorType { eCommon, eAuthenticationRequired }
}
