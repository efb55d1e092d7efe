// Stand-in for the maker's toolkit: the DORTAREL.Toolkit.Std namespace, which the OTP
// authenticator's view model imports (the members it calls come from bosxixi.Toolkit14).
namespace DORTAREL.Toolkit.Std
{
    public static class StdNamespace { }
}
