// Stand-in for System.DirectoryServices.AccountManagement (Mono has no such assembly, and .NET's
// throws on Linux). Only what EbPrincipal uses: the abstract base class Principal and its
// protected parameterless constructor.
namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal
    {
        protected Principal()
        {
        }
    }
}
