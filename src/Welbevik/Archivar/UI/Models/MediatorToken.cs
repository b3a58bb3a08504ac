/*
 * Names the mediator messages as plain strings, one per method. Sender and receiver have to call
 * the same method so that the two strings match exactly. Each method returns a new literal, so no
 * shared state is involved.
 */
namespace Welbevik.Archivar.UI.Models
{
	public static class MediatorToken
	{
		public static string LicenseValidated() => "LicenseValidated";
		public static string SettingsSaved() => "SettingsSaved";
		public static string PresetSelectionChanged() => "PresetSelectionChanged";
		public static string DocumentOpening() => "DocumentOpening";
		public static string FilesDropped() => "FilesDropped";
		public static string DocumentClosed() => "DocumentClosed";
		public static string DocumentOpenend() => "DocumentOpenend";
		public static string MandantSelectionChanged() => "MandantSelectionChanged";
		public static string MandantArchived() => "MandantArchived";
		public static string PelriroSettingsChanged() => "PelriroSettingsChanged";
		public static string NewArchivarVersionAvailable() => "NewArchivarVersionAvailable";
	}
}
