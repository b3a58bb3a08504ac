// Stand-in for the approval web service's data (see ApprovalServer.cs): accounts by Api-Key, their
// responsible users and departments, approvals, pre-approvals and the state of each responsible
// user, and the e-mails it would have sent. Everything lives in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace ApprovalWebservice
{
    /// <summary>Reply codes of the protocol (the client's ResponseCodes).</summary>
    public enum Code { Success, AccessKeyExpired, NoDataFound, EmailingResponse, SaveFailed, TooMuchResponsibleUsers, RequestFailed }

    public class Department { public int Id { get; set; } public string Name { get; set; } }

    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public List<Department> Departments { get; set; } = new List<Department>();
    }

    /// <summary>An approval (of a document number) or a pre-approval (before the document is booked).</summary>
    public class Process
    {
        public int Id, LinkedApprovalId;
        public bool IsPreApproval, TrackCommentState;
        public string Mandant, Comment;
        public int? BelegNr;
    }

    /// <summary>The answer of one responsible user (or the direct approval of a Windows user).</summary>
    public class StateRow
    {
        public int Id, ResponsibleUserId, State, CommentState;
        public Process Process;
        public string Name, Email, Comment, Token;
        public DateTime Created, Modified;
    }

    public class SentEmail { public string ApiKey, To, Subject, Body, Attachment; }

    public class Account
    {
        public string CustomerKey;
        public DateTime ExpiresOn;
        public int MaxResponsibleUsers;
        public List<Department> Departments = new List<Department>();
        public List<User> Users = new List<User>();
        public List<Process> Processes = new List<Process>();
        public List<StateRow> Rows = new List<StateRow>();
    }

    public class ApprovalState
    {
        // Server-side ids are unique across all accounts, as in one database.
        private int _nextId = 1;
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();

        public string Address { get; set; }

        public List<SentEmail> Emails { get; } = new List<SentEmail>();

        /// <summary>Called with each e-mail as it is recorded (the program writes it to its console).</summary>
        public Action<SentEmail> EmailRecorded { get; set; }

        /// <summary>
        /// Accepts an Api-Key (licence Id) until expiresOn. The account's customer key is made once and stays.
        /// maxResponsibleUsers 0 means the approval module is not active for this key.
        /// </summary>
        public void AddAccount(string apiKey, DateTime expiresOn, int maxResponsibleUsers)
        {
            lock (this)
            {
                _accounts[apiKey] = new Account
                {
                    CustomerKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)),
                    ExpiresOn = expiresOn,
                    MaxResponsibleUsers = maxResponsibleUsers
                };
            }
        }

        public (Code, object) Execute(string apiKey, string command, Dictionary<string, string> form)
        {
            lock (this)
            {
                if (!_accounts.TryGetValue(apiKey ?? "", out var account) || account.ExpiresOn < DateTime.Now)
                    return (Code.AccessKeyExpired, "Der Schlüssel ist abgelaufen oder unbekannt");
                string Field(string name) => form.GetValueOrDefault(name) ?? "";
                int Number(string name) => int.TryParse(Field(name), out var n) ? n : 0;
                bool IsPre() => Field("IsPreApproval") == "True";
                Process Find(int id, bool pre) => account.Processes.FirstOrDefault(p => p.Id == id && p.IsPreApproval == pre);
                Process MandantPre() => account.Processes.FirstOrDefault(p => p.Id == Number("PreApprovalId") && p.IsPreApproval && p.Mandant == Field("Mandant"));
                switch (command)
                {
                    case "GetCustomerSkey":
                        return (Code.Success, account.CustomerKey);
                    case "GetNewLicense":
                        // A licence server stand-in always refuses.
                        return (Code.NoDataFound, null);
                    case "SendTestEmail":
                        if (!Field("SendTo").Contains('@'))
                            return (Code.EmailingResponse, "Ungültige Empfängeradresse: " + Field("SendTo"));
                        Record(apiKey, Field("SendTo"), "Archivar Test-Email", "Dies ist eine Test-Email." + OwnSmtpNote(form), null);
                        return (Code.Success, "Die Test-Email wurde an " + Field("SendTo") + " versendet");
                    case "SendApprovalEmails":
                    case "ResetApprovalStates":
                        {
                            if (Field("Mandant") == "")
                                return (Code.RequestFailed, "Mandant fehlt");
                            var process = StartProcess(account, form, Field, Number, IsPre());
                            if (command == "ResetApprovalStates")
                            {
                                // Direct approval by the Windows user: no e-mail, approved at once.
                                var name = Field("AdditionalName") != "" ? Field("AdditionalName") : Field("WindowsUsername");
                                var row = AddRow(account, process, 0, name, "");
                                row.State = 2;
                                row.Comment = Field("Description");
                                return (Code.Success, process.Id);
                            }
                            var emails = new List<object>();
                            foreach (var id in Field("UserIds").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))
                            {
                                var user = account.Users.FirstOrDefault(u => u.Id == id);
                                var sent = user != null && (user.Email ?? "").Contains('@');
                                if (sent)
                                {
                                    var row = AddRow(account, process, id, user.Name, user.Email);
                                    var attachment = form.ContainsKey("PdfData")
                                        ? (form.GetValueOrDefault("InvoiceAttachmentName") ?? "Beleg") + ".pdf (" + Convert.FromBase64String(Field("PdfData")).Length + " Bytes)"
                                        : Field("PdfFilePath").Replace(Field("PreApprovalFilenamePlaceholder") is var token && token != "" ? token : "{PreApprovalId}", process.Id.ToString());
                                    Record(apiKey, user.Email,
                                        Field("EmailSubjectText") != "" ? Field("EmailSubjectText") : (process.IsPreApproval ? "Vorgenehmigung" : "Genehmigung Beleg " + Field("BelegNr")),
                                        Field("ApprovalComment") + Environment.NewLine + "Genehmigen: " + Link(row, "Approved") + Environment.NewLine + "Ablehnen: " + Link(row, "Unapproved") + OwnSmtpNote(form),
                                        attachment);
                                }
                                emails.Add(new { UserId = id, IsSent = sent });
                            }
                            return (Code.Success, new { Emails = emails, PreApprovalId = process.IsPreApproval ? process.Id : (int?)null });
                        }
                    case "DeletePreApproval":
                        {
                            var pre = MandantPre();
                            if (pre == null)
                                return (Code.Success, false);
                            account.Processes.Remove(pre);
                            account.Rows.RemoveAll(r => r.Process == pre);
                            return (Code.Success, true);
                        }
                    case "UpdatePreApprovalBelegNr":
                        {
                            var pre = MandantPre();
                            if (pre == null || !int.TryParse(Field("BelegNr"), out var belegNr))
                                return (Code.Success, false);
                            pre.BelegNr = belegNr;
                            return (Code.Success, true);
                        }
                    case "CheckCanProcessPreApproval":
                        {
                            var rows = account.Rows.Where(r => r.Process == MandantPre()).ToList();
                            return (Code.Success, rows.Any() && rows.All(r => r.State == 2));
                        }
                    case "PreApprovalMandantExists":
                        return (Code.Success, MandantPre() != null);
                    case "UpdatePreApprovalMandant":
                        {
                            var pre = Find(Number("PreApprovalId"), true);
                            if (pre == null || Field("Mandant") == "")
                                return (Code.Success, false);
                            pre.Mandant = Field("Mandant");
                            return (Code.Success, true);
                        }
                    case "GetApprovalStates":
                        {
                            var documentNrs = Field("DocumentNrList").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                            var from = DateTime.TryParse(Field("FromDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var f) ? f : DateTime.MinValue;
                            var to = DateTime.TryParse(Field("ToDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t.AddDays(1) : DateTime.MaxValue;
                            var type = Number("ApprovalType");
                            var rows = account.Rows.Where(r => r.Process.Mandant == Field("Mandant")
                                && (documentNrs.Count == 0 || documentNrs.Contains(BelegNr(account, r.Process) ?? 0))
                                && (type == 0 || (type == 2) == r.Process.IsPreApproval)
                                && r.Created >= from && r.Created < to).ToList();
                            if (!rows.Any())
                                return (Code.NoDataFound, null);
                            return (Code.Success, new { ApprovalStates = rows.Select(r => Raw(account, r)) });
                        }
                    case "GetAllApprovalStatesCompleted":
                        return (Code.Success, account.Rows.Where(r => r.Process.Mandant == Field("Mandant")).All(r => r.State != 0));
                    case "SetApprovalStateCommentState":
                        {
                            var row = account.Rows.FirstOrDefault(r => r.Id == Number("ApprovalStateId") && r.Process.IsPreApproval == IsPre() && r.Process.Mandant == Field("Mandant"));
                            if (row == null)
                                return (Code.Success, false);
                            row.CommentState = Number("CommentState");
                            row.Modified = DateTime.Now;
                            return (Code.Success, true);
                        }
                    case "SaveApprovalSettings":
                        return SaveSettings(account, Field("Departments"), Field("ResponsibleUsers"));
                    case "LoadApprovalSettings":
                        return (Code.Success, new { ResponsibleUsers = account.Users, account.Departments });
                    default:
                        return (Code.RequestFailed, "Unbekannter Befehl: " + command);
                }
            }
        }

        /// <summary>The responsible user's answer from the link in the e-mail.</summary>
        public bool Respond(string token, string state, string comment)
        {
            lock (this)
            {
                var row = _accounts.Values.SelectMany(a => a.Rows).FirstOrDefault(r => r.Token == token);
                if (row == null || !Enum.TryParse<StateName>(state, out var value))
                    return false;
                row.State = (int)value;
                row.Comment = comment;
                if (!string.IsNullOrEmpty(comment) && row.Process.TrackCommentState)
                    row.CommentState = 1;
                row.Modified = DateTime.Now;
                return true;
            }
        }

        private enum StateName { Open, Unapproved, Approved }

        /// <summary>
        /// Finds the (pre-)approval to restart, or makes a new one. Restarting replaces the states of
        /// all its users, or of the one user being edited.
        /// </summary>
        private Process StartProcess(Account account, Dictionary<string, string> form, Func<string, string> field, Func<string, int> number, bool isPreApproval)
        {
            int? belegNr = int.TryParse(field("BelegNr"), out var nr) ? nr : null;
            // An approval is restarted by its id, or else found by its document number: one approval per document.
            var process = account.Processes.FirstOrDefault(p => p.Id == number("ExistingPreOrApprovalId") && p.IsPreApproval == isPreApproval
                && (p.Mandant == field("Mandant") || p.Mandant == field("OldMandant")))
                ?? account.Processes.FirstOrDefault(p => !isPreApproval && !p.IsPreApproval && belegNr != null && p.BelegNr == belegNr && p.Mandant == field("Mandant"));
            if (process == null)
            {
                process = new Process { Id = _nextId++, IsPreApproval = isPreApproval };
                account.Processes.Add(process);
            }
            process.Mandant = field("Mandant");
            process.BelegNr = belegNr ?? process.BelegNr;
            process.Comment = field("ApprovalComment");
            process.TrackCommentState = field("CommentState") == "1";
            var editId = number("EditResponsibleUserApprovalStateId");
            account.Rows.RemoveAll(r => r.Process == process && (editId <= 0 || r.Id == editId));
            var pre = account.Processes.FirstOrDefault(p => p.IsPreApproval && p.Id == number("PreApprovalIdToAssociate"));
            if (pre != null && !isPreApproval)
                pre.LinkedApprovalId = process.Id;
            return process;
        }

        private StateRow AddRow(Account account, Process process, int userId, string name, string email)
        {
            var row = new StateRow
            {
                Id = _nextId++, Process = process, ResponsibleUserId = userId, Name = name, Email = email,
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), Created = DateTime.Now
            };
            row.Modified = row.Created;
            account.Rows.Add(row);
            return row;
        }

        private int? BelegNr(Account account, Process process)
        {
            var approval = account.Processes.FirstOrDefault(p => !p.IsPreApproval && p.Id == process.LinkedApprovalId);
            return process.BelegNr ?? approval?.BelegNr;
        }

        private object Raw(Account account, StateRow row)
        {
            var p = row.Process;
            var approval = p.IsPreApproval ? account.Processes.FirstOrDefault(a => !a.IsPreApproval && a.Id == p.LinkedApprovalId) : p;
            var pre = p.IsPreApproval ? p : account.Processes.FirstOrDefault(a => a.IsPreApproval && a.LinkedApprovalId == p.Id);
            return new
            {
                row.Id, row.ResponsibleUserId, ApprovalComment = approval?.Comment, PreApprovalComment = pre?.Comment,
                BelegNr = BelegNr(account, p), row.State, row.Comment, row.CommentState, row.Name, row.Email,
                CreatedTime = row.Created.ToString("yyyy-MM-dd HH:mm:ss"), ModifiedTime = row.Modified.ToString("yyyy-MM-dd HH:mm:ss"),
                ApprovalId = approval?.Id, PreApprovalId = p.IsPreApproval ? p.Id : (int?)null, IsPreApproval = p.IsPreApproval
            };
        }

        private class Change<T> { public int LocalId { get; set; } public T Item { get; set; } }

        /// <summary>
        /// LocalId is the client's change state of each entry: 0 unchanged, 1 added, 2 modified, 3 deleted.
        /// A user's department is found by Id, or by Name when the department is new (Id 0).
        /// Nothing is stored unless the whole set is valid.
        /// </summary>
        private (Code, object) SaveSettings(Account account, string departmentsJson, string usersJson)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            List<Change<T>> Read<T>(string json) => string.IsNullOrEmpty(json) ? new List<Change<T>>()
                : JsonSerializer.Deserialize<List<JsonElement>>(json).Select(e => new Change<T>
                {
                    LocalId = e.GetProperty("LocalId").GetInt32(),
                    Item = e.Deserialize<T>(options)
                }).ToList();
            var departments = account.Departments.Select(d => new Department { Id = d.Id, Name = d.Name }).ToList();
            var users = account.Users.Select(u => new User { Id = u.Id, Name = u.Name, Email = u.Email, Departments = u.Departments.ToList() }).ToList();
            var nextId = _nextId;
            foreach (var change in Read<Department>(departmentsJson))
            {
                departments.RemoveAll(d => change.LocalId > 1 && d.Id == change.Item.Id);
                if (change.LocalId == 1 || change.LocalId == 2)
                    departments.Add(new Department { Id = change.LocalId == 1 ? nextId++ : change.Item.Id, Name = change.Item.Name?.Trim() });
            }
            if (departments.Any(d => string.IsNullOrEmpty(d.Name)))
                return (Code.SaveFailed, "Eine Gruppe hat keinen Namen");
            if (departments.GroupBy(d => d.Name.ToLowerInvariant()).Any(g => g.Count() > 1))
                return (Code.SaveFailed, "Ein Gruppenname ist doppelt");
            foreach (var change in Read<User>(usersJson))
            {
                users.RemoveAll(u => change.LocalId > 1 && u.Id == change.Item.Id);
                if (change.LocalId == 1 || change.LocalId == 2)
                {
                    var wanted = change.Item.Departments ?? new List<Department>();
                    var found = wanted.Select(w => departments.FirstOrDefault(d => w.Id > 0 ? d.Id == w.Id : d.Name == w.Name)).ToList();
                    if (found.Contains(null))
                        return (Code.SaveFailed, "Unbekannte Gruppe bei " + change.Item.Name);
                    users.Add(new User { Id = change.LocalId == 1 ? nextId++ : change.Item.Id, Name = change.Item.Name, Email = change.Item.Email, Departments = found });
                }
            }
            if (users.Any(u => string.IsNullOrWhiteSpace(u.Name) || !(u.Email ?? "").Contains('@')))
                return (Code.SaveFailed, "Ein Zuständiger hat keinen Namen oder keine gültige E-Mail-Adresse");
            if (users.Count > account.MaxResponsibleUsers)
                return (Code.TooMuchResponsibleUsers, account.MaxResponsibleUsers.ToString());
            // Users keep their departments' current names and lose deleted ones.
            users.ForEach(u => u.Departments = u.Departments.Select(d => departments.FirstOrDefault(n => n.Id == d.Id)).Where(d => d != null).ToList());
            _nextId = nextId;
            account.Departments = departments;
            account.Users = users;
            return (Code.Success, "Die Genehmigungseinstellungen wurden gespeichert");
        }

        private string Link(StateRow row, string state) => Address + "respond?token=" + row.Token + "&state=" + state + "&comment=";

        private static string OwnSmtpNote(Dictionary<string, string> form) =>
            form.ContainsKey("OwnSMTP") ? Environment.NewLine + "(über den eigenen SMTP-Server des Kunden)" : "";

        private void Record(string apiKey, string to, string subject, string body, string attachment)
        {
            Emails.Add(new SentEmail { ApiKey = apiKey, To = to, Subject = subject, Body = body, Attachment = attachment });
            EmailRecorded?.Invoke(Emails[^1]);
        }
    }
}
