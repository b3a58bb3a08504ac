/*
 * Carries the inputs of a document processing run: mandant path, document identifier, page range,
 * processing type, approval flags and id, and an optional progress reporter.
 * RestartProcessingArguments adds the responsible user, that user's approval state, any existing
 * approval comment and the restart option.
 */
using Welbevik.Archivar.Documents;
using System;

namespace Welbevik.Archivar.Services
{
    public class ProcessingArgumentsBase
    {
        public string MandantPath { get; set; }
        public string DocumentIdentifier { get; set; }
        public int PageFrom { get; set; }
        public int PageTo { get; set; }
        public virtual ProcessingType ProcessingType { get; set; }
        public bool IsApprovalModuleActive { get; set; }
        public int PreOrApprovalId { get; set; }
        public IProgress<ProcessingProgress> Progress { get; set; }
    }

    public class RestartProcessingArguments : ProcessingArgumentsBase
    {
        public int EditResponsibleUserId { get; set; }
        public int EditResponsibleUserApprovalStateId { get; set; }
        public string ExistingApprovalComment { get; set; }
        public RestartApprovalDocumentOptions Option { get; set; }
    }
}
