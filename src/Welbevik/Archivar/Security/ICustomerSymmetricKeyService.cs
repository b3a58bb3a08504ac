namespace Welbevik.Archivar.Security
{
    /// <summary>
    /// The customer's symmetric key, with which stored passwords and data sent to the server are encrypted.
    /// </summary>
    public interface ICustomerSymmetricKeyService
    {
        string Key { get; }
        void LoadKey();
    }
}
