/*
 * Defines one operation: removing an address identified by its long ID.
 */
namespace MyAccount
{
    public interface IAddressPanel
    {
        void Remove(long addressID);
    }
}
