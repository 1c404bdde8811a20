namespace VellevanX.Core.DBContext
{
    /// <summary>What an address view shows of a shipping or a billing address.</summary>
    public interface IAddressModel
    {
        int id { get; }
        string address { get; }
        string address2 { get; }
        string city { get; }
        string state { get; }
        string zipCode { get; }
        string phone { get; }
    }
}
