/*
 * Validates a department name. The name must not be blank, and no other non-deleted entry may
 * carry the same trimmed name in the private collection field of the validated object that the
 * attribute names.
 */
#region Using Directives

using Welbevik.Archivar.Settings.Extern;
using Welbevik.Framework.Collections;
using Welbevik.Framework.UI.MVVM;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

#endregion

namespace Welbevik.Archivar.DataExtern.UI.Settings.Validation
{
	public class DepartmentValidationAttribute : ValidationAttribute
	{
		private readonly string _fieldName;

		public DepartmentValidationAttribute(string fieldName)
		{
			_fieldName = fieldName;
		}

		#region Properties

		public override bool RequiresValidationContext
		{
			get => true;
		}

		#endregion

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			FieldInfo fi = validationContext.ObjectType.GetField(_fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
			object listObj = fi.GetValue(validationContext.ObjectInstance);

			// The duplicate check runs only when the field holds exactly this collection type;
			// otherwise only the blank check applies.
			if (value != null && listObj != null && listObj.GetType() == typeof(ObservableCollectionNotifying<IDepartmentViewModel>))
			{
				ObservableCollectionNotifying<IDepartmentViewModel> list = (ObservableCollectionNotifying<IDepartmentViewModel>)listObj;

				// The count includes the validated entry itself, so more than one match means a
				// duplicate; "A" and " A " trim alike and count as two.
				if (list.Count(p => (p?.Name?.Trim() ?? "") == value.ToString().Trim() && p.State != ChangeState.Deleted) > 1)
				{
					return new ValidationResult("Die Gruppe mit dem Namen '" + value.ToString().Trim() + "' wurde bereits erfasst.", new string[] { "Name" });
				}
			}

			// Null, empty or whitespace-only names fail; returning null reports success.
			if (value == null || string.IsNullOrEmpty(value.ToString().Trim()))
			{
				return new ValidationResult("Der Name der Gruppe darf nicht leer sein.", new string[] { "Name" });
			}
			else return null;
		}
	}
}
