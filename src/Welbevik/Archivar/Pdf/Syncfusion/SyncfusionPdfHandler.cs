/*
 * Wraps the Syncfusion PDF library for file-level work: counting pages, checking metadata,
 * exporting, importing and flattening annotations, signing, merging, extracting and removing
 * pages, concatenating, and Base64 export. Most methods open a PdfLoadedDocument from a path,
 * change it, and save either back to that path or to a new one. Private helpers are shared:
 * GetToLargePageIndexes and CreateResizedPage redraw pages larger than A4 onto A4 pages, and
 * SetProducerAndCreator stamps most new outputs. The WelbevikOCR custom metadata entry records
 * whether OCR is done, and merging, storing and appending either carry it forward or downgrade it.
 * Some methods log and swallow errors, while others let them propagate.
 */
using Welbevik.Archivar.Auxiliary;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Pdf.Syncfusion
{
    public class SyncfusionPdfHandler : IPdfHandler
    {
        private readonly IExceptionUtility _exceptionUtility;
        public SyncfusionPdfHandler(IExceptionUtility exceptionUtility)
        {
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
        }

        public int PagesCount(string path)
        {
            using (var loadedDocument = new PdfLoadedDocument(path))
            {
                // A document whose Pages collection is null counts as having zero pages.
                var count = loadedDocument.Pages?.Count ?? 0;
                loadedDocument.Close(true);
                return count;
            }            
        }

        /// <summary>
        /// Returns true only if the key exists and its value equals the given value exactly, by
        /// ordinal string comparison.
        /// </summary>
        public bool HasCustomMetadata(string file, string key, string value)
        {
            using (PdfLoadedDocument doc = new PdfLoadedDocument(file))
            {
                if (doc.DocumentInformation.CustomMetadata.ContainsKey(key) &&
                    doc.DocumentInformation.CustomMetadata[key] == value)
                {
                    doc.Close(true);
                    return true;
                }
                doc.Close(true);
                return false;
            }
        }

        public bool IsCurrentFileSizeToLargeForEmail(string path)
        {
            // A null, empty or missing path is reported as not too large rather than as an error.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return false;
            }
            var fileInfo = new FileInfo(path);
            // 1024 KB <--> 1 MB
            var legalSizeLimitInKB = 14000;
            // Integer division truncates to whole KB. For example, 14,336,000 bytes / 1024 =
            // 14000, which counts as too large, while 14,335,999 bytes gives 13999, which does
            // not.
            var isToLarge = fileInfo.Length / 1024 >= legalSizeLimitInKB;
            if (isToLarge)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetDocumentTitleAttribute(string path, string title)
        {
            using (var loadedDocument = new PdfLoadedDocument(path))
            {
                loadedDocument.DocumentInformation.Title = title;
                // Save() without a path writes the change back to the file that was opened.
                loadedDocument.Save();
                loadedDocument.Close(true);
            }
        }

        public void FlattenAllAnnotations(string path)
        {
            try
            {
                using (var loadedDocument = new PdfLoadedDocument(path))
                {
                    loadedDocument.FlattenAnnotations();
                    loadedDocument.Save();
                    loadedDocument.Close(true);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a document that cannot be opened or saved is
                // left as it was, and the caller is not told.
                _exceptionUtility?.LogException(e, nameof(SyncfusionPdfHandler) + "." + nameof(FlattenAllAnnotations) + "()");
            }
        }

        public string ExportAllAnnotations(string pdfFile)
        {
            try
            {
                // The temp file gets an .fdf extension, but the content is written in XFDF format;
                // ImportAllAnnotations reads it back in the same format.
                var tempFilePath = TempFileHelper.GetFile(".fdf");
                using (var loadedDocument = new PdfLoadedDocument(pdfFile))
                {
                    if (loadedDocument.ExportAnnotations(tempFilePath, AnnotationDataFormat.XFdf))
                    {
                        return tempFilePath;
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionUtility?.LogException(e, nameof(SyncfusionPdfHandler) + "." + nameof(ExportAllAnnotations) + "()");
            }
            // Returns null both when an exception occurs and when the library reports that the
            // export failed; the caller owns and must clean up a returned temp file.
            return null;
        }

        public bool ImportAllAnnotations(string pdfFile, string tempAnnotationsFile)
        {
            try
            {
                // A missing annotations file returns false without touching the PDF.
                if (!string.IsNullOrWhiteSpace(tempAnnotationsFile) && File.Exists(tempAnnotationsFile))
                {
                    using (var loadedDocument = new PdfLoadedDocument(pdfFile))
                    {
                        loadedDocument.ImportAnnotations(tempAnnotationsFile, AnnotationDataFormat.XFdf);
                        loadedDocument.Save();
                        loadedDocument.Close(true);
                    }
                    try
                    {
                        // The temp annotations file is consumed here. If it cannot be deleted,
                        // that is ignored and the import still counts as successful.
                        File.Delete(tempAnnotationsFile);
                    }
                    catch { }
                    return true;
                }
            }
            catch (Exception e)
            {
                _exceptionUtility?.LogException(e, nameof(SyncfusionPdfHandler) + "." + nameof(ImportAllAnnotations) + "()");
            }
            return false;
        }

        public async Task SignPdfAsync(string inputPath,
                                       string outputPath,
                                       bool disabledLtv,
                                       string timestampServer,
                                       X509Certificate2 cert)
        {
            using (var loadedDocument = new PdfLoadedDocument(inputPath))
            {
                // The signature is placed on the first page and named with the local time at
                // signing, in day.month.year hour:minute form.
                var certificate = new PdfCertificate(cert);
                var signature = new PdfSignature(loadedDocument,
                                                 loadedDocument.Pages[0],
                                                 certificate,
                                                 "Welbevik Signatur " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
                signature.Settings.CryptographicStandard = CryptographicStandard.CADES;
                signature.Settings.DigestAlgorithm = DigestAlgorithm.SHA256;
                signature.TimeStampServer = new TimeStampServer(new Uri(timestampServer));
                // IsValid is read on a thread-pool thread so the caller is not blocked while it is
                // checked.
                bool isValid = await Task.Run(() =>
               {
                   return signature.TimeStampServer.IsValid;
               });
                if (!isValid)
                {
                    // This exception is what makes QuoVadisSwissAdvancedSoftKeySigner retry with
                    // its second timestamp server.
                    throw new WebException("Fehler beim Signieren des Belegs. Zeitserver ist nicht erreichbar.");
                }
                if (disabledLtv)
                {
                    signature.EnableLtv = false;
                }
                else
                {
                    signature.EnableLtv = true;
                }
                // The signed result goes to outputPath; the input file is only read.
                loadedDocument.Save(outputPath);
            }
        }
        
        public void MergeFiles(string path, string[] pieces, bool setOcrDoneTag = false)
        {
            using (var finalDoc = new PdfDocument())
            {
                // The pieces are file paths merged in array order into an empty document, with
                // shared resources optimised.
                PdfDocument.Merge(finalDoc,
                                  new PdfMergeOptions()
                                  {
                                      OptimizeResources = true
                                  },
                                  pieces);
                if (setOcrDoneTag)
                {
                    // The producer, creator and OCR tag are only set when the caller asks for
                    // them, so a default merge carries no WelbevikOCR entry.
                    SetProducerAndCreator(finalDoc);
                    SetWelbevikOCRDoneMetaTag(finalDoc);
                }
                finalDoc.Save(path);
                finalDoc.Close(true);
            }
        }

        public string ExportPageRangeToTempFile(string filePath, int startPage, int endPage)
        {
            var tempFilePath = TempFileHelper.GetFile(".pdf");

            using (var loadedDocument = new PdfLoadedDocument(filePath))
            {
                using (var document = new PdfDocument())
                {
                    // The page indices are passed to ImportPageRange unchanged; the caller owns
                    // the returned temp file.
                    document.ImportPageRange(loadedDocument, startPage, endPage);
                    document.Save(tempFilePath);
                    document.Close(true);
                }
                loadedDocument.Close(true);
            }
            return tempFilePath;
        }

        /// <summary>
        /// The numbers in excludedPages are zero-based page indices; indices outside the document
        /// are ignored.
        /// </summary>
        public void RemovePages(string path, int[] excludedPages)
        {
            using (var doc = new PdfLoadedDocument(path))
            {
                // Turning off incremental update makes Save rewrite the whole file instead of
                // appending a change section to the old content.
                doc.FileStructure.IncrementalUpdate = false;
                if (doc.Pages != null && doc.Pages.Count > 0)
                {
                    // Pages are removed from last to first so each removal does not shift pages
                    // not yet checked. With three pages and {0, 2}, index 2 goes first and then
                    // index 0; going forward, removing 0 would move the original third page to
                    // index 1, and it would be missed.
                    for (int i = doc.Pages.Count - 1; i >= 0; i--)
                    {
                        if (excludedPages.Contains(i))
                        {
                            doc.Pages.RemoveAt(i);
                        }
                    }
                }
                if (doc.Pages.Count > 0)
                {
                    SetProducerAndCreator(doc);
                    doc.Save(path);
                }
                else
                {
                    // When every page is excluded, the source file is deleted instead of saved
                    // empty.
                    File.Delete(path);
                }
                doc.Close(true);
            }
        }

        public void Concatenate(string[] paths, string destPath)
        {
            using (var finalDoc = new PdfDocument())
            {
                // New pages default to A4, which is the target size for pages redrawn from
                // oversized sources.
                finalDoc.EnableMemoryOptimization = true;
                finalDoc.PageSettings.Size = PdfPageSize.A4;
                var hasWelbevikOcrDoneMetaTagList = new List<bool>();
                foreach (var path in paths)
                {
                    // Each source is opened with the library's repair flag set.
                    var loadedDoc = new PdfLoadedDocument(path, true);
                    hasWelbevikOcrDoneMetaTagList.Add(HasWelbevikOCRDoneMetaTag(loadedDoc));
                    var toLargePageIndexes = GetToLargePageIndexes(loadedDoc);
                    if (toLargePageIndexes?.Count > 0)
                    {
                        for (int i = 0; i < loadedDoc.Pages.Count; i++)
                        {
                            var loadedDocPage = loadedDoc.Pages[i];
                            // Oversized pages are drawn, scaled, onto a new A4 page; all other
                            // pages are imported as they are, so page order is kept.
                            if (toLargePageIndexes.Any(ind => ind == i))
                            {
                                var blankPage = finalDoc.Pages.Add();
                                blankPage.Section.PageSettings = finalDoc.PageSettings;
                                CreateResizedPage(blankPage, loadedDocPage);
                            }
                            else
                            {
                                finalDoc.ImportPage(loadedDoc, loadedDocPage);
                            }
                        }
                    }
                    else
                    {
                        // Files without oversized pages are appended whole.
                        finalDoc.Append(loadedDoc);
                    }
                    // Each loaded source must stay open until finalDoc is saved, because the
                    // imported pages still refer to it; this ties its disposal to finalDoc's
                    // Close.
                    finalDoc.DisposeOnClose(loadedDoc);
                }
                try
                {
                    SetProducerAndCreator(finalDoc);
                    if (paths.Length == hasWelbevikOcrDoneMetaTagList.Count)
                    {
                        // The output is marked as OCR done only if every source carried the Done
                        // tag; one untagged source leaves the entry unset.
                        if (hasWelbevikOcrDoneMetaTagList.All(b => b == true))
                        {
                            finalDoc.DocumentInformation.CustomMetadata["WelbevikOCR"] = "Done";
                        }
                    }
                }
                catch { }
                // Destinations starting with \\client, in any letter case, are written to a local
                // temp file first and then copied across.
                if (destPath.ToLower().StartsWith(@"\\client"))
                {
                    SaveLocalOnCitrixWorkspaceApp(finalDoc, destPath);
                }
                else
                {
                    finalDoc.Save(destPath);
                }
                finalDoc.Close(true);
            }
        }

        /// <summary>
        /// Prüft eine Datei auf Korrupt und versucht diese auf zu lösen
        /// </summary>
        public void RepairFile(string path)
        {
            // The read-only check compares the flag names as text; a read-only file makes the
            // method throw ReadonlyException before anything is opened.
            var attribs = File.GetAttributes(path);
            if (attribs.ToString().IndexOf(FileAttributes.ReadOnly.ToString()) > -1)
            {
                throw new ReadonlyException();
            }

            using (var doc = new PdfLoadedDocument(path, true))
            {
                var toLargePageIndexes = GetToLargePageIndexes(doc);
                if (toLargePageIndexes?.Count > 0)
                {
                    // For each oversized page, an A4 page is inserted at its index, which pushes
                    // the original to index + 1. The original is then drawn onto the new page and
                    // removed, so the page count and the later stored indices stay aligned.
                    foreach (var index in toLargePageIndexes)
                    {
                        var loadedDocPage = doc.Pages[index];
                        CreateResizedPage(doc.Pages.Insert(index, PdfPageSize.A4), loadedDocPage);
                        doc.Pages.Remove(loadedDocPage);
                    }
                }
                doc.Save(path);
                doc.Close(true);
            }
        }

        /// <summary>
        /// Returns the zero-based indices of pages whose width and height both exceed A4 by more
        /// than 100 points. With A4 at 595 x 842, a page must be wider than 695 and taller than
        /// 942: A3 at 842 x 1191 qualifies, while A4 landscape at 842 x 595 does not.
        /// </summary>
        private List<int> GetToLargePageIndexes(PdfLoadedDocument doc)
        {
            var list = new List<int>();
            try
            {
                for (int i = 0; i < doc.Pages.Count; i++)
                {
                    var loadedDocPage = doc.Pages[i];
                    if (loadedDocPage.Size.Width > PdfPageSize.A4.Width + 100)
                    {
                        if (loadedDocPage.Size.Height > PdfPageSize.A4.Height + 100)
                        {
                            list.Add(i);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception, the indices found so far are returned rather than none.
                _exceptionUtility?.LogException(e, nameof(SyncfusionPdfHandler) + "." + nameof(GetToLargePageIndexes) + "()");
            }
            return list;
        }

        private void CreateResizedPage(PdfPageBase destPage, PdfPageBase inputPage)
        {
            PdfTemplate pageTemplate = inputPage.CreateTemplate();
            // The template is stretched to the full client area of the destination page, so the
            // content is scaled to fill it and its aspect ratio can change.
            destPage.Graphics.DrawPdfTemplate(pageTemplate,
                                          new PointF(0, 0),
                                          new SizeF(destPage.Graphics.ClientSize.Width,  // X
                                                    destPage.Graphics.ClientSize.Height  // Y
                                ));
        }

        private void SaveLocalOnCitrixWorkspaceApp(PdfDocument destDoc, string destPath)
        {
            var tempPath = TempFileHelper.GetFile(".pdf");
            destDoc.Save(tempPath);
            // The copy overwrites an existing file at destPath; a failure to delete the temp file
            // is ignored.
            File.Copy(tempPath, destPath, true);
            try
            {
                File.Delete(tempPath);
            }
            catch { }
        }

        public void SaveAs(string sourcePath, string destPath, int[] includedPages, PdfSavingType savingType)
        {
            // Saving types other than these three do nothing.
            if (savingType == PdfSavingType.SaveAs || savingType == PdfSavingType.SaveSelectedPages)
            {
                StoreFile(sourcePath, destPath, includedPages);
            }
            else if (savingType == PdfSavingType.AppendSelectedPages)
            {
                AppendToFile(sourcePath, destPath, includedPages);
            }
        }

        private void StoreFile(string sourcePath, string destPath, int[] includedPages)
        {
            try
            {
                var hasAnnotations = false;
                using (PdfLoadedDocument loadedDoc = new PdfLoadedDocument(sourcePath))
                {
                    using (var newDoc = new PdfDocument())
                    {
                        // Pages are copied in source order, and only those whose index is in
                        // includedPages.
                        hasAnnotations = ImportPages(loadedDoc, newDoc, includedPages);

                        // If no included index matched a page, nothing is saved and no destination
                        // file or directory is created.
                        if (newDoc.Pages != null && newDoc.Pages.Count > 0)
                        {
                            var newFileDir = Path.GetDirectoryName(destPath);
                            if (!Directory.Exists(newFileDir))
                            {
                                Directory.CreateDirectory(newFileDir);
                            }

                            SetProducerAndCreator(newDoc);
                            if (HasWelbevikOCRDoneMetaTag(loadedDoc))
                            {
                                newDoc.DocumentInformation.CustomMetadata["WelbevikOCR"] = "Done";
                            }
                            newDoc.Save(destPath);
                        }
                        newDoc.Close(true);
                    }
                    loadedDoc.Close(true);
                }
                if (hasAnnotations)
                {
                    // The saved file is reopened afterwards to adjust its annotations, so this
                    // runs only after newDoc has been written and closed.
                    FormatAnnotations(destPath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void AppendToFile(string sourcePath, string destPath, int[] includedPages)
        {
            try
            {
                var hasAnnotations = false;
                using (PdfLoadedDocument sourceDoc = new PdfLoadedDocument(sourcePath))
                {
                    using (PdfLoadedDocument destDoc = new PdfLoadedDocument(destPath))
                    {
                        // Existing signature fields whose names start with Welbevik are removed
                        // from the destination before pages are appended to it.
                        RemoveAllWelbevikSignatureFields(destDoc);
                        hasAnnotations = ImportPages(sourceDoc, destDoc, includedPages);
                        // Because && binds tighter than ||, the destination is marked NotCompleted
                        // when the source has no WelbevikOCR entry at all, whatever the
                        // destination holds. It is also marked when the source entry is not Done
                        // while the destination is Done. A source holding Done leaves the
                        // destination entry unchanged.
                        if (!sourceDoc.DocumentInformation.CustomMetadata.ContainsKey("WelbevikOCR") ||
                            sourceDoc.DocumentInformation.CustomMetadata["WelbevikOCR"] != "Done" && HasWelbevikOCRDoneMetaTag(destDoc))
                        {
                            destDoc.DocumentInformation.CustomMetadata["WelbevikOCR"] = "NotCompleted";
                        }
                        destDoc.Save(destPath);
                        destDoc.Close(true);
                    }
                    sourceDoc.Close(true);
                }
                if (hasAnnotations)
                {
                    FormatAnnotations(destPath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pages are imported in source order, not in includedPages order. Duplicate and
        /// out-of-range indices have no effect. Returns true if any imported page has at least one
        /// annotation.
        /// </summary>
        private bool ImportPages(PdfLoadedDocument sourceDoc, PdfDocumentBase destDoc, int[] includedPages)
        {
            var hasAnnotations = false;
            for (int i = 0; i < sourceDoc.Pages.Count; i++)
            {
                if (includedPages.Contains(i))
                {
                    if (sourceDoc.Pages[i].Annotations?.Count > 0)
                    {
                        hasAnnotations = true;
                    }
                    destDoc.ImportPage(sourceDoc, i);
                }
            }
            return hasAnnotations;
        }

        private void FormatAnnotations(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (var loadedDocument = new PdfLoadedDocument(path))
                    {
                        foreach (PdfLoadedPage page in loadedDocument.Pages)
                        {
                            foreach (PdfLoadedAnnotation annotation in page.Annotations)
                            {
                                // Free-text annotations are flattened into the page content. All
                                // other annotations get the Print flag, so they appear when the
                                // document is printed.
                                if (annotation is PdfLoadedFreeTextAnnotation)
                                {
                                    annotation.Flatten = true;
                                }
                                else if (!annotation.AnnotationFlags.HasFlag(PdfAnnotationFlags.Print))
                                {
                                    annotation.AnnotationFlags |= PdfAnnotationFlags.Print;
                                }
                            }
                        }
                        loadedDocument.Save();
                        loadedDocument.Close(true);
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionUtility?.LogException(e, nameof(SyncfusionPdfHandler) + "." + nameof(FormatAnnotations) + "()");
            }
        }

        public string GetCompressedBase64String(string path)
        {
            // Returns null if anything fails, since every exception in the conversion is
            // swallowed.
            string result = null;
            var tempPath = TempFileHelper.GetFile(".pdf");
            try
            {
                using (var loadedDocument = new PdfLoadedDocument(path))
                {
                    loadedDocument.FileStructure.IncrementalUpdate = false;
                    // The signature fields are removed only from the in-memory copy; the loaded
                    // file is never saved, so the file at path keeps them.
                    RemoveAllWelbevikSignatureFields(loadedDocument);
                    using (var doc = new PdfDocument())
                    {
                        doc.FileStructure.IncrementalUpdate = false;
                        // The content is re-saved into a fresh document at the best compression
                        // level and encoded in memory, without writing to disk.
                        doc.Compression = PdfCompressionLevel.Best;
                        doc.Append(loadedDocument);
                        SetProducerAndCreator(doc);
                        using (MemoryStream docStream = new MemoryStream())
                        {
                            doc.Save(docStream);
                            result = Convert.ToBase64String(docStream.ToArray());
                            doc.Close(true);
                        }
                    }
                    loadedDocument.Close(true);
                }
            }
            catch { }
            try
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Returns true only if at least one signature field whose name starts with Welbevik was
        /// removed. The prefix test is case-sensitive.
        /// </summary>
        private bool RemoveAllWelbevikSignatureFields(PdfLoadedDocument doc)
        {
            try
            {
                if (doc.Form == null)
                {
                    return false;
                }

                // Matches are collected first and removed afterwards, because removing from Fields
                // while enumerating it would change the collection being iterated.
                var toRemove = new List<PdfLoadedSignatureField>();
                foreach (var item in doc.Form.Fields)
                {
                    if (item is PdfLoadedSignatureField sigField)
                    {
                        if (sigField.Name.StartsWith("Welbevik"))
                        {
                            toRemove.Add(sigField);
                        }
                    }
                }

                if (toRemove != null && toRemove.Any())
                {
                    foreach (var i in toRemove)
                    {
                        doc.Form.Fields.Remove(i);
                    }
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when the WelbevikOCR entry exists with the exact value Done; any error counts
        /// as false.
        /// </summary>
        private bool HasWelbevikOCRDoneMetaTag(PdfDocumentBase doc)
        {
            try
            {
                if (doc.DocumentInformation?.CustomMetadata != null)
                {
                    return doc.DocumentInformation.CustomMetadata.ContainsKey("WelbevikOCR") &&
                           doc.DocumentInformation.CustomMetadata["WelbevikOCR"] == "Done";
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Overwrites both fields on every call, whatever the source document held.
        /// </summary>
        private void SetProducerAndCreator(PdfDocumentBase document)
        {
            document.DocumentInformation.Producer = "Archivar";
            document.DocumentInformation.Creator = "Archivar";
        }

        /// <summary>
        /// Sets or overwrites the WelbevikOCR entry to Done.
        /// </summary>
        private void SetWelbevikOCRDoneMetaTag(PdfDocumentBase doc)
        {
            doc.DocumentInformation.CustomMetadata["WelbevikOCR"] = "Done";
        }
    }
}
