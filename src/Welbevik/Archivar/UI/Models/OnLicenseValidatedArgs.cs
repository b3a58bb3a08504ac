/*
 * Holds the validity flag and message that ValidateLicense sends through the mediator.
 */
namespace Welbevik.Archivar.UI.Models
{
	public class OnLicenseValidatedArgs
	{
		public bool IsValid { get; set; }
		public string Message { get; set; }
	}
}
