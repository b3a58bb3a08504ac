namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Filing folder and private filing folder of a mandant.
    /// </summary>
    public class PelriroFilingPath : SageFilingPath
    {
    }

    /// <summary>
    /// The older name of the same pair; the Sage50 classes take it.
    /// </summary>
    public class SageFilingPath
    {
        public string MandantFilingPath { get; set; }
        public string PrivateMandantFilingPath { get; set; }
    }
}
