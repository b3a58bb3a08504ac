/*
 * Implements the COM DMS provider interface that the accounting program calls, linking mandants
 * that are set up for Archivar to it. Show, save and change notifications each hand their work to
 * RunAsOwnTask, which starts it on a thread-pool task and logs any exception, so the host's call
 * returns before the work is done. Each of these three parses the metadata through
 * VTMetdata.Extract and stops when IsArchivarMandant rejects the mandant. Save and change then set
 * the DocId through BelegeHandler and send the Beleg via ArchivarInteractor without awaiting it.
 * The remaining interface members only log their input and return null where a value is expected.
 */
using System;
using System.Threading.Tasks;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.Shared;

namespace Welbevik.Archivar.Pelriro.DMS
{
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("Archivar.SageDMSProvider")]
    [Guid("230b7829-f8af-4f8d-8c4c-9874d4feb524")]
    public class SageDMSProvider : Interop.DMSProvider.IDMSProvider
    {
        /// <summary>
        /// This one logger is shared by all calls, including those running at the same time on
        /// background tasks.
        /// </summary>
        private readonly LogWriter logWriter;

        public SageDMSProvider()
        {
            this.logWriter = new LogWriter();

            this.logWriter.Log("DMS.Ctor()");

            // Settings load in the background and nothing here waits for them, so methods called
            // right after construction may run before loading has finished. Failures are logged
            // rather than thrown to the COM caller.
            this.RunAsOwnTask(async () =>
                                  {
                                      try
                                      {
                                          await ArchivarSettings.FastLoadAndSetSettings("DMSProvider");
                                      }
                                      catch (Exception e)
                                      {
                                          this.logWriter.LogException(e, "SageDMSProvider.Ctor()");
                                      }
                                  });
        }

        /// <summary>
        /// Zeigt die Belegsicht aus Archivar an
        /// </summary>
        public void ShowDocument(string sDocID, object vtMetaData)
        {
            this.RunAsOwnTask(
                () =>
                    {
                        this.logWriter.Log("DMS.ShowDocument: {0}", sDocID);
                        this.logWriter.LogObj(vtMetaData, "DMS.ShowDocument:");

                        var mData = VTMetdata.Extract(vtMetaData);

                        //// Ist der fragliche Mandant mit Archivar verbunden?
                        if (!ArchivarSettings.IsArchivarMandant(mData.MandantPath, mData.Password))
                        {
                            this.logWriter.Log("Dieser Mandant ist nicht mit Archivar verknüpft: " + mData.MandantPath);
                            return;
                        }

                        // The password comes from the metadata and is null when the metadata holds
                        // only the mandant path.
                        new BelegOpener(this.logWriter, mData.Password).Open(mData.MandantPath, sDocID);
                    });
        }

        /// <summary>
        /// Wird aufgerufen, wenn ein neuer Beleg gespeichert wird
        /// </summary>
        public void SaveDocument(string sDocID, object vtMetaData)
        {
            this.RunAsOwnTask(
                () =>
                {
                    this.logWriter.Log("DMS.SaveDocument: (DocID: {0})", sDocID);
                    this.logWriter.LogObj(vtMetaData, "DMS.SaveDocument:");

                    var mData = VTMetdata.Extract(vtMetaData);

                    //// Ist der fragliche Mandant mit Archivar verbunden?
                    if (!ArchivarSettings.IsArchivarMandant(mData.MandantPath, mData.Password))
                    {
                        this.logWriter.Log("Dieser Mandant ist nicht mit Archivar verknüpft: " + mData.MandantPath);
                        return;
                    }

                    // The DocId is set first, and the send starts only after SetBelegNrAsDocId
                    // returns. FireAndForgetSafeAsync logs any failure of the send instead of
                    // passing it on.
                    BelegeHandler.SetBelegNrAsDocId(this.logWriter, mData.MandantPath, mData.BelegNr, mData.BelegNrRaw, mData.BelegIndex, mData.Password);

                    // ReSharper disable once MethodHasAsyncOverload
                    new ArchivarInteractor().SendBeleg(mData.MandantPath, mData.BelegNr).FireAndForgetSafeAsync(this.logWriter);
                });
        }

        public void DocumentChanged(string sDocID, object vtMetaData)
        {
            this.RunAsOwnTask(
                () =>
                {
                    this.logWriter.Log("DMS.DocumentChanged: (DocID: {0})", sDocID);
                    this.logWriter.LogObj(vtMetaData, "DMS.DocumentChanged:");

                    var mData = VTMetdata.Extract(vtMetaData);

                    // Index 4 of the raw metadata is taken as the current DocId. Metadata with
                    // fewer than five items throws here, and RunAsOwnTask logs that exception.
                    var docIDMarshalObj = mData.Raw[4];

                    //// Ist der fragliche Mandant mit Archivar verbunden?
                    if (!ArchivarSettings.IsArchivarMandant(mData.MandantPath, mData.Password))
                    {
                        this.logWriter.Log("Dieser Mandant ist nicht mit Archivar verknüpft: " + mData.MandantPath);
                        return;
                    }

                    // Only a missing or empty DocId is rewritten; otherwise the Beleg is just sent
                    // again.
                    if (string.IsNullOrEmpty(docIDMarshalObj != null ? docIDMarshalObj.ToString() : null))
                    {
                        BelegeHandler.SetBelegNrAsDocId(this.logWriter, mData.MandantPath, mData.BelegNr, mData.BelegNrRaw, mData.BelegIndex, mData.Password);
                        this.logWriter.Log("DMS.DocumentChanged: (Neue DocId: {0})", mData.BelegNrRaw);

                    }

                    // ReSharper disable once MethodHasAsyncOverload
                    new ArchivarInteractor().SendBeleg(mData.MandantPath, mData.BelegNr).FireAndForgetSafeAsync(this.logWriter);
                });
        }

        /// <summary>
        /// Returns null on every call, so no DocId is generated here; SaveDocument and
        /// DocumentChanged write ids through BelegeHandler instead.
        /// </summary>
        public string CreateDocID(object vtMetaData)
        {
            string res = null;
            this.logWriter.Log("DMS.CreateDocID: {0}", res);
            return res;

        }

        public object InitProvider(object vtMetaData)
        {
            // Logging errors are swallowed so initialization never throws to the host, and the
            // provider returns no state.
            try
            {
                this.logWriter.LogObj(vtMetaData, "DMS.InitProvider:");
            }
            catch
            {
                // ignored
            }
            return null;
        }

        /// <summary>
        /// Task.Run returns at once and the task is not kept, so callers cannot await or observe
        /// it. Exceptions from action are logged inside the task; the outer catch covers only
        /// failures to schedule it.
        /// </summary>
        private void RunAsOwnTask(Action action)
        {
            try
            {
                Task.Run(
                    () =>
                        {
                            try
                            {
                                action();
                            }
                            catch (Exception ex)
                            {
                                this.logWriter.LogException(ex, "Fehler!");
                            }
                        });
            }
            catch (Exception exc)
            {
                this.logWriter.LogException(exc, "Fehler!");
            }
        }

        /// <summary>
        /// Printing, deletion, status changes and pending saves are only logged, and nothing is
        /// sent to Archivar or the ledger for them.
        /// </summary>
        public void PrintDocument(string sDocID, object vtMetaData)
        {
            this.logWriter.Log("DMS.PrintDocument: {0}", sDocID);
        }

        public void StartProvider(object vtMetaData)
        {
            this.logWriter.LogObj(vtMetaData, "DMS.StartProvider:");
        }

        public object GetOpenDocInfo()
        {
            this.logWriter.Log("DMS.GetOpenDocInfo");
            return null;
        }

        public void SavePendingDocument(object vtDocInfo, string sDocID, object vtMetaData)
        {
            this.logWriter.Log("DMS.SavePendingDocument0: {0}", sDocID);
            this.logWriter.LogObj(vtMetaData, "DMS.SavePendingDocument1:");
            this.logWriter.LogObj(vtDocInfo, "DMS.SavePendingDocument2:");
        }

        public string GetVirtualPrinterName()
        {
            this.logWriter.Log("DMS.GetVirtualPrinterName");
            return null;
        }

        public void DeleteDocument(string sDocID, object vtMetaData)
        {
            this.logWriter.Log("DMS.DeleteDocument0: {0}", sDocID);
            this.logWriter.LogObj(vtMetaData, "DMS.DeleteDocument1:");
        }

        public void SetDocumentStatus(string sDocID, object vtMetaData)
        {
            this.logWriter.Log("DMS.SetDocumentStatus: {0}", sDocID);
            this.logWriter.LogObj(vtMetaData, "DMS.SetDocumentStatus:");
        }

        public void FibuVersion(object vtVerInfo)
        {
            this.logWriter.LogObj(vtVerInfo, "DMS.SetDocumFibuVersionentStatus:");
        }
    }
}
