namespace LandaLin.Core.Objects
{
    /// <summary>The LandaLin face of VellevanX's account; the same token and account data.</summary>
    public class Account : VellevanX.Core.Objects.Account
    {
    }
}
