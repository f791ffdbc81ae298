/*
 * Account status, from not registered through expired or disabled.
 */
namespace FenviVo.Common
{
    public enum eUserAccountStatus { sNotRegistered, sValid, sAboutToExpire, sExpired, sDisabled }
}
