/*
 * Maps the Account table for LINQ to SQL. The columns that can be NULL use nullable types. Four
 * one-to-many links, each keyed by the account's id, lead to Child, AccountAddress, BillingAddress
 * and AccountDefaultBillingAddress rows. Each link keeps its rows in the private EntitySet named
 * by its Storage, so LINQ to SQL fills that field directly.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace VellevanX.Core.DBContext
{
    [Table(Name = "Account")]
    public class Account
    {
        /// <summary>
        /// A string key; the other tables refer to it through accountID or parentAccountID.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string id { get; set; }
        [Column] public string emailAddress { get; set; }
        [Column] public string firstName { get; set; }
        [Column] public string lastName { get; set; }
        [Column] public bool emailSignup { get; set; }
        /// <summary>
        /// These nullable columns can come back null, so reading them needs a HasValue check or a
        /// default.
        /// </summary>
        [Column] public byte? genderID { get; set; }
        [Column] public DateTime? birthday { get; set; }
        [Column] public bool? doesLikeBook { get; set; }
        [Column] public bool? doesLikeCard { get; set; }
        [Column] public bool? doesLikeCalendar { get; set; }
        [Column] public bool? doesLikePanel { get; set; }
        [Column] public bool? doesLikePrint { get; set; }
        [Column] public bool? doesLikePoster { get; set; }
        [Column] public bool? doesLikeCanvas { get; set; }

        /// <summary>
        /// Created with the object, so Childs is never null, even before anything is loaded or
        /// added.
        /// </summary>
        private EntitySet<Child> childs = new EntitySet<Child>();

        /// <summary>
        /// The setter uses Assign, which replaces the set's contents but keeps the same tracked set
        /// object.
        /// </summary>
        [Association(Storage = "childs", ThisKey = "id", OtherKey = "parentAccountID")]
        public EntitySet<Child> Childs { get { return childs; } set { childs.Assign(value); } }

        private EntitySet<AccountAddress> accountAddresses = new EntitySet<AccountAddress>();

        [Association(Storage = "accountAddresses", ThisKey = "id", OtherKey = "accountID")]
        public EntitySet<AccountAddress> AccountAddresses { get { return accountAddresses; } set { accountAddresses.Assign(value); } }

        private EntitySet<BillingAddress> billingAddresses = new EntitySet<BillingAddress>();

        [Association(Storage = "billingAddresses", ThisKey = "id", OtherKey = "accountID")]
        public EntitySet<BillingAddress> BillingAddresses { get { return billingAddresses; } set { billingAddresses.Assign(value); } }

        private EntitySet<AccountDefaultBillingAddress> defaultBillingAddresses = new EntitySet<AccountDefaultBillingAddress>();

        /// <summary>
        /// accountID is the primary key of AccountDefaultBillingAddress, so this set never holds
        /// more than one row.
        /// </summary>
        [Association(Storage = "defaultBillingAddresses", ThisKey = "id", OtherKey = "accountID")]
        public EntitySet<AccountDefaultBillingAddress> AccountDefaultBillingAddresses
        {
            get { return defaultBillingAddresses; }
            set { defaultBillingAddresses.Assign(value); }
        }
    }
}
