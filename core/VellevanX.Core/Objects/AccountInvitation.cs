using System;

namespace VellevanX.Core.Objects
{
    /// <summary>
    /// An invitation an account sent (Invited) or a sign-up through its link (not Invited), with its state:
    /// 'I' invited, 'C' completed (the friend signed up), 'X' the address had an account already.
    /// </summary>
    public class AccountInvitation
    {
        internal const int DaysValid = 30;

        public bool Invited { get; set; }
        public string EmailAddress { get; set; }
        public DateTime CreationTimestamp { get; set; }
        public string Status { get; set; }

        public string GetStatusText()
        {
            switch (Status)
            {
                case "C": return "Completed";
                case "X": return "Existing User";
                default: return CreationTimestamp.AddDays(DaysValid) < DateTime.Now ? "Expired" : "Invited";
            }
        }
    }
}
