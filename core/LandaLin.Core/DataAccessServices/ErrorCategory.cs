namespace LandaLin.Core.DataAccessServices
{
    /// <summary>Event-log categories of the account calls' errors.</summary>
    public enum ErrorCategory { AccountError = 3 }
}
