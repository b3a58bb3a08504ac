/*
 * Declares asynchronous preparation of an array of files, optionally as a copy, that returns a
 * string, plus access to the start document.
 */
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Services
{
    public interface IDocumentPreparingService
    {
        Boolean IsPreApprovalFile { get; }

        String GetStartDocument();

        Task<String> PrepareAsync(String[] files, Boolean createCopy);
    }
}
