using Welbevik.Archivar.Accounting;

namespace Welbevik.Archivar.Sage50
{
    /// <summary>
    /// Approval settings for three account types, stored as one '|'-separated string such as
    /// "True|False|True".
    /// </summary>
    public class ApprovalSageAccounts
    {
        public ApprovalSageAccounts()
        {
        }

        public ApprovalSageAccounts(string values) 
        {
            // A null or empty string gives the default: only Kreditors approval is on.
            if (string.IsNullOrEmpty(values))
            {
                Kreditors = true;
                Debitors = false;
                Fibu = false;
                return;
            }

            // A string without exactly three parts turns all three off. With three parts, each
            // must parse as a bool, or bool.Parse throws.
            if (values.Split('|').Length != 3)
            {
                Kreditors = false;
                Debitors = false;
                Fibu = false;
                return;
            }

            var valueArray = values.Split('|');
            Kreditors = bool.Parse(valueArray[0]);
            Debitors = bool.Parse(valueArray[1]);
            Fibu = bool.Parse(valueArray[2]);
        }

        public ApprovalSageAccounts(ApprovalSageAccountsInfo info)
        {
            Kreditors = info.Kreditors;
            Debitors = info.Debitors;
            Fibu = info.Fibu;
        }

        /// <summary>
        /// Produces the format the string constructor reads, e.g. "True|False|False".
        /// </summary>
        public string GetStringFromValues()
        {
            return Kreditors.ToString() + "|" + Debitors.ToString() + "|" + Fibu.ToString();
        }

        public bool Kreditors { get; set; }
        public bool Debitors { get; set; }
        public bool Fibu { get; set; }
    }
}
