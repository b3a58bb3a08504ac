/*
 * Two misc categories, Specials 1 and Expenses 2, without description attributes.
 */
using System;

namespace velriRel.Entities
{
	[Serializable]
	public enum MB_MiscType
	{
		Specials = 1,
		Expenses = 2
	}
}
