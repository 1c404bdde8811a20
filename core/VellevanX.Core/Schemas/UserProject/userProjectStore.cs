using System;

namespace VellevanX.Core.Schemas.UserProject
{
    /// <summary>A yearbook project's store: until when it takes pre-orders.</summary>
    public class userProjectStore
    {
        public DateTime preorderDeadline { get; set; }
    }
}
