/*
 * Maps the shipping-address and billing-address tables, plus the two tables that mark an account's
 * default address of each kind. AccountAddress and BillingAddress both provide every member
 * IAddressModel needs, so one view can show either. The default shipping mark is reached from the
 * address through accountAddressID, while the default billing mark is reached from Account.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace VellevanX.Core.DBContext
{
    [Table(Name = "AccountAddress")]
    public class AccountAddress : IAddressModel
    {
        /// <summary>
        /// The database assigns this on insert. It stays 0 until SubmitChanges, and then LINQ to
        /// SQL reads the new value back.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
        [Column] public string accountID { get; set; }
        [Column] public string firstName { get; set; }
        [Column] public string lastName { get; set; }
        [Column] public string address { get; set; }
        [Column] public string address2 { get; set; }
        [Column] public string city { get; set; }
        [Column] public string state { get; set; }
        [Column] public string zipCode { get; set; }
        [Column] public string phone { get; set; }
        [Column] public DateTime creationTimestamp { get; set; }

        /// <summary>
        /// Loaded when first used; its Entity is null when no default-shipping row has
        /// accountAddressID equal to this id.
        /// </summary>
        private EntityRef<AccountDefaultShippingAddress> defaultShippingAddress;

        /// <summary>The account's default-shipping mark when it is on this address, else null.</summary>
        [Association(Storage = "defaultShippingAddress", ThisKey = "id", OtherKey = "accountAddressID")]
        public AccountDefaultShippingAddress AccountDefaultShippingAddress
        {
            get { return defaultShippingAddress.Entity; }
            set { defaultShippingAddress.Entity = value; }
        }
    }

    [Table(Name = "AccountDefaultShippingAddress")]
    public class AccountDefaultShippingAddress
    {
        /// <summary>
        /// Keyed by the account, so each account has at most one default shipping address.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string accountID { get; set; }
        /// <summary>
        /// Holds an AccountAddress id; the association above matches it against that address.
        /// </summary>
        [Column] public int accountAddressID { get; set; }
    }

    [Table(Name = "BillingAddress")]
    public class BillingAddress : IAddressModel
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
        [Column] public string accountID { get; set; }
        [Column] public string firstName { get; set; }
        [Column] public string lastName { get; set; }
        [Column] public string address { get; set; }
        [Column] public string address2 { get; set; }
        [Column] public string city { get; set; }
        [Column] public string state { get; set; }
        [Column] public string zipCode { get; set; }
        [Column] public string phone { get; set; }
        [Column] public string creditCardLabel { get; set; }
        [Column] public DateTime creationTimestamp { get; set; }

        /// <summary>
        /// The many-to-one side of Account.BillingAddresses, matched through accountID.
        /// </summary>
        private EntityRef<Account> account;

        /// <summary>
        /// IsForeignKey marks accountID as the column that points at Account.id.
        /// </summary>
        [Association(Storage = "account", ThisKey = "accountID", OtherKey = "id", IsForeignKey = true)]
        public Account Account
        {
            get { return account.Entity; }
            set { account.Entity = value; }
        }
    }

    /// <summary>The account's default billing address, by the billing address's id.</summary>
    [Table(Name = "AccountDefaultBillingAddress")]
    public class AccountDefaultBillingAddress
    {
        /// <summary>
        /// One row per account, like the shipping default.
        /// </summary>
        [Column(IsPrimaryKey = true)] public string accountID { get; set; }
        /// <summary>
        /// Despite its name, this column holds a BillingAddress id.
        /// </summary>
        [Column] public int accountAddressID { get; set; }
    }
}
