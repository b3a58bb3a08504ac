/*
 * Event data holding the first and last page of a selection.
 */
namespace Welbevik.Archivar.UI.PdfView
{
  using System;

  public class FirstLastPageSelectedEventArgs : EventArgs
  {
    public int FirstPage { get; set; }
    public int LastPage { get; set; }
  }
}
