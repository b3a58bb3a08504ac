/*
 * Document kinds with implicit values: Offer 0, OrderConfirmation 1, Invoice 2.
 */
namespace velriRel.Entities
{
    public enum DocumentType
    {
        Offer,
        OrderConfirmation,
        Invoice
    }
}
