/*
 * Maps a Title to its localized salutation text from the Strings resources. Titles without a case
 * here, including undefined values, give an empty string.
 */
using velriRel.Entities;

namespace velriRel.Common
{
    public static class TitleToSalutationConverter
    {
        public static string Convert(Title title)
        {
            switch (title)
            {
                case Title.Herr:
                    return Strings.Salutation_Herr;
                case Title.Frau:
                    return Strings.Salutation_Frau;
                case Title.Familie:
                    return Strings.Salutation_Familie;

                default:
                    return string.Empty;
            }
        }
    }
}
