/*
 * Converts approval data between JSON text and Approval objects using System.Text.Json. Reading
 * follows one path: GetApprovalArrayProperty pulls the ExportMandantApprovalData.Approvals array,
 * GetApprovalData turns each element into an Approval, and GetApprovalStateData turns each of its
 * ApprovalStates into a ResponsibleUserState, with GetProperty giving null for absent keys.
 * GetApprovalDataExportJsonString writes that same layout, so its output can be read back by these
 * methods and by GetMandantPathFromLocalFile. GetAutomaticApprovalExportJsonDataString builds a
 * separate, ArchivarData-rooted payload for a single document. The class keeps no state between
 * calls.
 */
using Archivar.DataExtern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.UI;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Welbevik.Archivar.DataExtern
{
    public class JsonFileService : IJsonFileService
    {
        public JsonFileService()
        {
        }

        /// <summary>
        /// Updates the given list in place and returns that same list. For each JSON approval whose
        /// DocumentNr matches the list, the first matching list entry takes the parsed
        /// ResponsibleUserStates. JSON approvals without a match are ignored, and if the JSON
        /// repeats a DocumentNr, the last occurrence wins. Without an Approvals array the list
        /// comes back unchanged.
        /// </summary>
        public List<Approval> FillApprovalStatesFromJsonString(List<Approval> approvals, string data)
        {
            var jsonApprovalsObj = GetApprovalArrayProperty(data);
            if (jsonApprovalsObj != null)
            {
                foreach (JsonElement jsonEl in jsonApprovalsObj.Value.EnumerateArray())
                {
                    Approval a = GetApprovalData(jsonEl);
                    if (approvals.Any(ins => ins.DocumentNr == a.DocumentNr))
                    {
                        approvals.First(ins => ins.DocumentNr == a.DocumentNr).ResponsibleUserStates = a.ResponsibleUserStates;
                    }
                }
            }
            return approvals;
        }

        public List<Approval> CreateApprovalStatesFromJsonFilePath(string filePath, DateTime? from = null, DateTime? to = null, int type = 0)
        {
            // Reads the whole file into memory; a missing file or malformed JSON throws instead of
            // yielding an empty list.
            return CreateApprovalStatesFromJsonString(File.ReadAllText(filePath), from, to, type);
        }

        /// <summary>
        /// Erzeugt Approval-Liste aus Json, optional gefiltert nach Typ und Zeitraum.
        /// </summary>
        public List<Approval> CreateApprovalStatesFromJsonString(string data, DateTime? from = null, DateTime? to = null, int type = 0)
        {
            // A missing or non-array Approvals property leaves this list empty rather than
            // returning null.
            List<Approval> approvals = new List<Approval>();

            var jsonApprovalsObj = GetApprovalArrayProperty(data);
            if (jsonApprovalsObj != null)
            {
                foreach (var jsonEl in jsonApprovalsObj.Value.EnumerateArray())
                {
                    // An element with a wrongly typed field, or a state lacking State or
                    // CommentState, throws here and aborts the whole parse.
                    Approval a = GetApprovalData(jsonEl);
                    // Type 0 applies no type filter, and any value other than 1 or 2 behaves the
                    // same way.
                    if(a != null)
                    {
                        // 1. Bei Typ 1 PreApprovals ignorieren
                        if (a.IsPreApproval && type == 1)
                           continue;

                        // 2. Bei Typ 2 nur PreApprovals zulassen
                        if (!a.IsPreApproval && type == 2)
                            continue;

                        // 3. Optional Timeframe nutzen, um passendende zu richten
                        if (from != null && a.ResponsibleUserStates.All(r => r.Created < from.Value))
                            continue;
                        // Together with the check above, an approval is kept when at least one
                        // state was created on or after from and at least one on or before to, and
                        // these may be different states. Example: states from January and December
                        // pass a June–July window although neither lies inside it. An approval
                        // with no states is dropped whenever from or to is given, because All is
                        // true on an empty sequence.
                        if (to != null && a.ResponsibleUserStates.All(r => r.Created > to.Value))
                            continue;

                        approvals.Add(a);
                    }
                }
            }
            return approvals;

        }

        /// <summary>
        /// Ermittelt den als letztes genutzten Mandanten-Pfad anhand des letzten Exports aus dem lokalen Archivar.
        /// </summary>
        public string GetMandantPathFromLocalFile(string filePath)
        {
            // Returns null when ExportMandantApprovalData or its MandantPath is absent, or when
            // MandantPath is not a JSON string; an unreadable file or malformed JSON throws
            // instead.
            string data = File.ReadAllText(filePath);
            using (JsonDocument document = JsonDocument.Parse(data))
            {
                JsonElement exportMandantApprovalDataObj;
                if (document.RootElement.TryGetProperty("ExportMandantApprovalData", out exportMandantApprovalDataObj))
                {
                    if (exportMandantApprovalDataObj.TryGetProperty("MandantPath", out var property)
                        && property.ValueKind == JsonValueKind.String)
                    {
                        return property.GetString();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when ExportMandantApprovalData or Approvals is absent or Approvals is not
        /// an array. Malformed text makes Parse throw, and TryGetProperty throws if the root or
        /// ExportMandantApprovalData is not a JSON object.
        /// </summary>
        private JsonElement? GetApprovalArrayProperty(string data)
        {
            using (JsonDocument document = JsonDocument.Parse(data))
            {
                JsonElement exportMandantApprovalDataObj;
                if (document.RootElement.TryGetProperty("ExportMandantApprovalData", out exportMandantApprovalDataObj))
                {
                    if (exportMandantApprovalDataObj.TryGetProperty("Approvals", out var property)
                        && property.ValueKind == JsonValueKind.Array)
                    {
                        // Clone copies the array out of the document, whose pooled buffers are
                        // released when the using block disposes it. Returning property itself
                        // would hand callers an element that can no longer be read.
                        return property.Clone();
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Absent numeric and boolean fields default to 0 and false, and absent strings to null,
        /// through GetProperty's null. A present field of the wrong kind, including an explicit
        /// JSON null for DocumentNr or Id, makes GetInt32 or GetBoolean throw
        /// InvalidOperationException. The method never returns null. A missing or non-array
        /// ApprovalStates leaves ResponsibleUserStates as the Approval constructed it.
        /// </summary>
        private Approval GetApprovalData(JsonElement approvalObj)
        {
            Approval approval = new Approval
            {
                DocumentNr = GetProperty(approvalObj, "DocumentNr")?.GetInt32() ?? 0,
                Id = GetProperty(approvalObj, "Id")?.GetInt32() ?? 0,
                IsPreApproval = GetProperty(approvalObj, "IsPreApproval")?.GetBoolean() ?? false,
                PreApprovalComment = GetProperty(approvalObj, "PreApprovalComment")?.GetString(),
                ApprovalComment = GetProperty(approvalObj, "ApprovalComment")?.GetString()
            };
            if (approvalObj.TryGetProperty("ApprovalStates", out var approvalStatesProperty) && approvalStatesProperty.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement approvalStateJsonEl in approvalStatesProperty.EnumerateArray())
                {
                    ResponsibleUserState state = GetApprovalStateData(approvalStateJsonEl);
                    if (state != null)
                        approval.ResponsibleUserStates.Add(state);
                }
            }

            return approval;
        }

        /// <summary>
        /// Unlike the other fields, State and CommentState are mandatory. Enum.Parse throws
        /// ArgumentNullException when the key is absent, and ArgumentException when the text,
        /// compared case-sensitively, names no member. It expects the member names that
        /// GetApprovalDataExportJsonString writes with ToString. Created and Modified pass on as
        /// the raw strings written from DisplayCreated and DisplayModified.
        /// </summary>
        private ResponsibleUserState GetApprovalStateData(JsonElement approvalStateObj)
        {
            int id = GetProperty(approvalStateObj, "Id")?.GetInt32() ?? 0;
            bool isPreApproval = GetProperty(approvalStateObj, "IsPreApproval")?.GetBoolean() ?? false;
            int responsibleUserId = GetProperty(approvalStateObj, "ResponsibleUserId")?.GetInt32() ?? 0;
            string name = GetProperty(approvalStateObj, "Name")?.GetString();
            string email = GetProperty(approvalStateObj, "Email")?.GetString();
            var state = (ApprovalStateEnum)Enum.Parse(typeof(ApprovalStateEnum), GetProperty(approvalStateObj, "State")?.GetString());
            string comment = GetProperty(approvalStateObj, "Comment")?.GetString();
            var commentState = (ApprovalStateCommentEnum)Enum.Parse(typeof(ApprovalStateCommentEnum), GetProperty(approvalStateObj, "CommentState")?.GetString());
            string created = GetProperty(approvalStateObj, "Created")?.GetString();
            string modified = GetProperty(approvalStateObj, "Modified")?.GetString();

            return new ResponsibleUserState(isPreApproval, id, responsibleUserId, name, email, state, comment, commentState, created, modified, false);
        }

        /// <summary>
        /// Turns TryGetProperty into a nullable so callers can chain ?. and ?? for defaults. It
        /// throws InvalidOperationException if element is not a JSON object, for example when an
        /// Approvals entry is a number.
        /// </summary>
        private JsonElement? GetProperty(JsonElement element, string name)
        {
            if (element.TryGetProperty(name, out var property))
            {
                return property;
            }
            else
            {
                return null;
            }
        }

        public string GetAutomaticApprovalExportJsonDataString(List<ResponsibleUser> responsibleUsers, InvoiceDocumentInformation invoiceDocumentInformation, DateTime creationDate, string filePath, string documentIdentifier, bool isPrivateDocument, bool isPreApproval, int newPreApprovalId, IApprovalSetNameAndDescriptionViewModel approvalSettings, string approvalComment)
        {
            // Users flagged SendEmail are written with IsDirectApproval false and their
            // departments. When no user is flagged or the list is null, a single direct-approval
            // entry is built from approvalSettings instead. If neither applies, ResponsibleUsers
            // stays an empty array.
            JsonArray responsibleUsersJsonArray = new JsonArray();
            // Falls ein Nutzer "manuell" ausgewählt wird, soll in die Liste der ResponsibleUsers dieser strukturiert aufgenommen werden.
            if (responsibleUsers != null && responsibleUsers.Any(ru => ru.SendEmail))
            {
                responsibleUsersJsonArray = new JsonArray(responsibleUsers.Where(ru => ru.SendEmail).Select(r =>
                {
                    JsonObject departmentJson = new JsonObject
                    {
                        { "IsDirectApproval", false },
                        { "Id", r.Id },
                        { "Name", r.Name },
                        { "Email", r.Email },
                        { "Departments", GetDepartmentsJsonArray(r.Departments) }
                    };
                    return departmentJson;
                }).ToArray());
            }
            else if (approvalSettings != null)
            {
                responsibleUsersJsonArray = new JsonArray(new JsonNode[] {
                    new JsonObject {
                            { "IsDirectApproval",  true },
                            { "WindowsUsername", approvalSettings.WindowsUsername },
                            { "AdditionalName", approvalSettings.AdditionalName },
                            { "Description", approvalSettings.Description }
                        }
                });
            }

            // Both dates use the pattern dd.MM.yyyy HH:mm:ss, with the colon taken from the
            // current culture's time separator. When invoiceDocumentInformation is null, the other
            // invoice fields become JSON null, but InvoiceDate becomes an empty string, because
            // interpolating a null value yields "".
            JsonObject mandant = new JsonObject
            {
                {
                    "ArchivarData", new JsonObject
                    {
                        { "DocumentNr", documentIdentifier },
                        { "CreationDate", $"{creationDate:dd.MM.yyyy HH:mm:ss}" },
                        { "Path", filePath },
                        { "Comment", approvalComment },
                        { "IsPreApproval", isPreApproval },
                        { "NewPreApprovalId", newPreApprovalId },
                        { "IsPrivateDocument", isPrivateDocument },
                        { "InvoiceDate", $"{invoiceDocumentInformation?.InvoiceDate:dd.MM.yyyy HH:mm:ss}" },
                        { "InvoiceNr", invoiceDocumentInformation?.InvoiceNr },
                        { "Vendor", invoiceDocumentInformation?.Vendor },
                        { "Amount", invoiceDocumentInformation?.Amount },
                        { "Currency", invoiceDocumentInformation?.Currency },
                        { "Code", invoiceDocumentInformation?.Code },
                        { "ResponsibleUsers", responsibleUsersJsonArray }
                    }
                }
            };

            return JsonHelper.SerializeJsonObject(mandant);
        }

        /// <summary>
        /// Returns an empty array, never null, when departments is null or empty, so every user
        /// entry carries a Departments key. Only Id and Name of each department are written.
        /// </summary>
        private JsonArray GetDepartmentsJsonArray(List<ResponsibleUserDepartment> departments)
        {
            JsonArray departmentsJsonArray = new JsonArray();
            if (departments != null && departments.Any())
            {
                departmentsJsonArray = new JsonArray(departments.Select(d =>
                {
                    JsonObject departmentJson = new JsonObject
                    {
                        { "Id", d.Id },
                        { "Name", d.Name }
                    };
                    return departmentJson;
                }).ToArray());
            }
            return departmentsJsonArray;
        }

        /// <summary>
        /// Writes the layout that GetApprovalArrayProperty, GetApprovalData, GetApprovalStateData
        /// and GetMandantPathFromLocalFile read back, with enum states written as member names so
        /// Enum.Parse can restore them. selectedPreset, result and each approval's
        /// ResponsibleUserStates must not be null, since they are dereferenced or passed to Select.
        /// </summary>
        public string GetApprovalDataExportJsonString(IEnumerable<Approval> result, PresetViewModel selectedPreset, DateTime creationDate, string username)
        {
            JsonObject mandant = new JsonObject
            {
                {
                    "ExportMandantApprovalData", new JsonObject
                    {
                        { "MandantPath",  selectedPreset.MandantPath},
                        { "CreationDate", $"{creationDate:dd.MM.yyyy HH:mm:ss}" },
                        { "Username", username },
                        { "Approvals", new JsonArray(result.Select(r =>
                            {
                                JsonObject approvalObj = new JsonObject
                                {
                                    { "Id", r.Id },
                                    { "DocumentNr", r.DocumentNr },
                                    { "IsPreApproval", r.IsPreApproval },
                                    { "PreApprovalComment", r.PreApprovalComment },
                                    { "ApprovalComment", r.ApprovalComment },
                                    { "ApprovalStates", new JsonArray(r.ResponsibleUserStates.Select(s => {
                                            JsonObject approvalStateObj = new JsonObject
                                            {
                                                { "Id", s.Id },
                                                { "IsPreApproval", s.IsPreApproval },
                                                { "ResponsibleUserId", s.ResponsibleUserId },
                                                { "Name", s.Name },
                                                { "Email", s.Email },
                                                { "State", s.State.ToString() },
                                                { "Comment", s.Comment },
                                                { "CommentState", s.CommentState.ToString() },
                                                { "Created", s.DisplayCreated },
                                                { "Modified", s.DisplayModified }};
                                            return approvalStateObj;
                                        }).ToArray())
                                    }
                                };
                                return approvalObj;
                            }).ToArray())
                        }
                    }
                }
            };
            return JsonHelper.SerializeJsonObject(mandant);
        }
    }
}
