namespace Hotfix.Standard.Core
{
    /// <summary>
    /// Core.InternalRpc as files under Hotfix.Standard name it: Hotfix.Core.InternalRpc itself,
    /// whose members and Type enum it inherits.
    /// </summary>
    public class InternalRpc : Hotfix.Core.InternalRpc
    {
    }
}
