/*
 * Text recognised in one page area, with the engine's mean confidence.
 */
namespace Welbevik.Archivar.Scan
{
    public class TextScanResult
    {
        public string Text { get; set; }

        public float MeanConfidence { get; set; }
    }
}
