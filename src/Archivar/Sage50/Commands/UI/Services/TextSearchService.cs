/*
 * Decides whether one approval matches a free-text search. The text is split into space-separated
 * terms, and each term is checked case-insensitively as a substring of the approval's own fields
 * and of each responsible user's fields. isOrSearch chooses whether one matching term is enough or
 * every term must match.
 */
using Welbevik.Archivar.DataExtern.Webservice;
using System.Collections.Generic;
using System.Linq;

namespace Archivar.Sage50.Commands.UI.Services
{
    public class TextSearchService
    {
        private readonly Approval _item;
        private readonly bool _isOrSearch;

        private readonly List<string> _searchTextList;

        public TextSearchService(string searchText, Approval item, bool isOrSearch)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                // Splitting on single spaces leaves empty entries for repeated spaces, e.g. "acme
                // 42" gives "acme", "", "42"; those entries are removed here.
                _searchTextList = searchText.Split(' ').ToList();
                _searchTextList.RemoveAll(i => string.IsNullOrEmpty(i));
            }

            _item = item;
            _isOrSearch = isOrSearch;
        }

        public bool ShowItem()
        {
            // No search text, or only spaces, shows every item.
            if (_searchTextList == null || !_searchTextList.Any())
            {
                return true;
            }

            if (_isOrSearch)
            {
                return _searchTextList.Any(s => !ShouldFilterOut(s));
            }
            // In AND mode each term must match somewhere, though not necessarily in the same
            // field; e.g. "acme 42" passes if "acme" is in Vendor and "42" is in DocumentNr.
            return _searchTextList.All(s => !ShouldFilterOut(s));
        }

        private bool ShouldFilterOut(string searchText)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                if (!Contains(_item.Vendor, searchText)
                    && !Contains(_item.InvoiceNr, searchText)
                    && !Contains(_item.AmountCurrency, searchText)
                    && !Contains(_item.DocumentNr.ToString(), searchText)
                    && !Contains(_item.LastUserChanged, searchText)
                    && !Contains(_item.DisplayInvoiceDate, searchText)
                    && !Contains(_item.ApprovalComment, searchText)
                    && !Contains(_item.PreApprovalComment, searchText)
                    && _item.ResponsibleUserStates.All(r => !Contains(r.Name, searchText)
                                                          && !Contains(r.Email, searchText)
                                                          && !Contains(r.DisplayCreated, searchText)
                                                          && !Contains(r.DisplayModified, searchText)
                                                          && !Contains(r.Comment, searchText)))
                {
                    return true;
                }
            }

            return false;
        }

        private bool Contains(string value, string searchText)
        {
            // Both sides are lowered with the current culture; null or empty values never match.
            return !string.IsNullOrEmpty(value) && value.ToLower().Contains(searchText.ToLower());
        }
    }
}
