/*
 * Declares the JSON work for approvals. Approval lists are built from a file path or a JSON
 * string, with optional from, to and type arguments, or existing approvals are filled from a
 * string. Export JSON is produced for an approval list or for one automatic approval request, and
 * a mandant path is taken from a local file path.
 */
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UI.ViewModels;
using System;
using System.Collections.Generic;
using Welbevik.Archivar.DataExtern;

using Archivar.DataExtern;
using System.Text.Json.Nodes;
using System.Linq;
using Welbevik.Archivar.Accounting;
using System.Text.Json;
using Welbevik.Archivar.DataExtern.UI;

namespace Welbevik.Archivar.DataExtern
{
    public interface IJsonFileService 
    {
        List<Approval> CreateApprovalStatesFromJsonFilePath(string filePath, DateTime? from = null, DateTime? to = null, int type = 0);
        List<Approval> CreateApprovalStatesFromJsonString(string data, DateTime? from = null, DateTime? to = null, int type = 0);
        /// <summary>
        /// Unlike the Create methods, this one takes an existing list and returns a list after
        /// filling it from the string.
        /// </summary>
        List<Approval> FillApprovalStatesFromJsonString(List<Approval> approvals, string data);
        string GetApprovalDataExportJsonString(IEnumerable<Approval> result, PresetViewModel selectedPreset, DateTime creationDate, string username);
        string GetAutomaticApprovalExportJsonDataString(List<ResponsibleUser> responsibleUsers, InvoiceDocumentInformation invoiceDocumentInformation, DateTime creationDate, string filePath, string documentIdentifier, bool isPrivateDocument, bool isPreApproval, int newPreApprovalId, IApprovalSetNameAndDescriptionViewModel approvalSettings, string approvalComment);
        string GetMandantPathFromLocalFile(string filePath);
    }
}
