/*
 * Gives LINQ to SQL access to the VellevanX tables. Each property returns this context's Table for
 * one mapped class. Queries and inserts made through those tables are tracked by the context until
 * SubmitChanges, so one unit of work should keep using one instance.
 */
using System.Configuration;
using System.Data.Linq;

namespace VellevanX.Core.DBContext
{
    /// <summary>LINQ to SQL over the VellevanX database (the web.config connection string "VellevanX").</summary>
    public class VellevanXDataContext : DataContext
    {
        /// <summary>
        /// Accepts any connection string; GetInstance supplies the one from configuration.
        /// </summary>
        public VellevanXDataContext(string connectionString) : base(connectionString)
        {
        }

        public static VellevanXDataContext GetInstance()
        {
            // Builds a new, separate context on each call. If the "VellevanX" entry is missing,
            // the indexer returns null and the .ConnectionString access throws
            // NullReferenceException.
            return new VellevanXDataContext(ConfigurationManager.ConnectionStrings["VellevanX"].ConnectionString);
        }

        /// <summary>
        /// For a given context, GetTable returns the same Table object every time it is asked for
        /// the same class.
        /// </summary>
        public Table<Account> Accounts { get { return GetTable<Account>(); } }
        public Table<Child> Childs { get { return GetTable<Child>(); } }
        public Table<AccountAddress> AccountAddresses { get { return GetTable<AccountAddress>(); } }
        public Table<AccountDefaultShippingAddress> AccountDefaultShippingAddresses { get { return GetTable<AccountDefaultShippingAddress>(); } }
        public Table<BillingAddress> BillingAddresses { get { return GetTable<BillingAddress>(); } }
        public Table<AccountDefaultBillingAddress> AccountDefaultBillingAddresses { get { return GetTable<AccountDefaultBillingAddress>(); } }
        public Table<UserProjectCollaborationRequest> UserProjectCollaborationRequests { get { return GetTable<UserProjectCollaborationRequest>(); } }
    }
}
