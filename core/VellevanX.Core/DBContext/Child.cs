using System;
using System.Data.Linq.Mapping;

namespace VellevanX.Core.DBContext
{
    /// <summary>A child's birthday on an account, numbered from 0 by childIndex.</summary>
    [Table(Name = "Child")]
    public class Child
    {
        [Column(IsPrimaryKey = true)] public string parentAccountID { get; set; }
        [Column(IsPrimaryKey = true)] public byte childIndex { get; set; }
        [Column] public DateTime birthday { get; set; }
    }

    /// <summary>A request to collaborate on a project, carrying a copy of the team user's name.</summary>
    [Table(Name = "UserProjectCollaborationRequest")]
    public class UserProjectCollaborationRequest
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
        [Column] public string teamUserID { get; set; }
        [Column] public string firstName { get; set; }
        [Column] public string lastName { get; set; }
    }
}
