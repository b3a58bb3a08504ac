// Stands in for the accounting program's DMS plug-in interface (type library Interop.DMSProvider): the members SageDMSProvider implements.
namespace Interop.DMSProvider
{
    public interface IDMSProvider
    {
        void ShowDocument(string sDocID, object vtMetaData);
        void SaveDocument(string sDocID, object vtMetaData);
        void DocumentChanged(string sDocID, object vtMetaData);
        string CreateDocID(object vtMetaData);
        object InitProvider(object vtMetaData);
        void PrintDocument(string sDocID, object vtMetaData);
        void StartProvider(object vtMetaData);
        object GetOpenDocInfo();
        void SavePendingDocument(object vtDocInfo, string sDocID, object vtMetaData);
        string GetVirtualPrinterName();
        void DeleteDocument(string sDocID, object vtMetaData);
        void SetDocumentStatus(string sDocID, object vtMetaData);
        void FibuVersion(object vtVerInfo);
    }
}
