namespace LandaLin.Core.Objects
{
    /// <summary>VellevanX's queued e-mail with the address of the person it is sent for.</summary>
    public class UserEmail : VellevanX.Core.Objects.UserEmail
    {
        public string senderAddress { get { return sender; } set { sender = value; } }
    }
}
