using Welbevik.Framework.UI.Converters;

namespace Archivar.UIBase.Auxiliary
{
    /// <summary>
    /// Convert boolean to the inverse boolean based on <see cref="IValueConverter"/>
    /// </summary>
    /// <seealso cref="Welbevik.Framework.UI.Converters.BooleanConverter{System.Boolean}" />
    public class BooleanToInversConverter : BooleanConverter<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanToInversConverter"/> class.
        /// </summary>
        public BooleanToInversConverter() : base(false, true)
        {
        }
    }
}
