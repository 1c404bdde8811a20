namespace LandaLin.Core.Enums
{
    public enum AccountStatus : byte { AccountEmailUnconfirmed = 1 }

    /// <summary>Brand ids as the Brand table holds them.</summary>
    public enum Brand { PelvaRex = 2 }

    public enum ReturnCodes { Success = 0, Error = 1, TokenError = 2 }
}
