namespace Welbevik.Archivar.UI.PdfView
{
  using System;
  using System.Windows;

  /// <summary>
  /// A page click (Rectangle null) or a marked area in PDF points of page PageNr (zero-based).
  /// </summary>
  public class AreaSelectedEventArgs : EventArgs
  {
    public int PageNr { get; set; }
    public Rect? Rectangle { get; set; }
    public double ZoomFactor { get; set; }
    public string CustomValues { get; set; }
  }
}
