/*
 * One entry of the voucher-state filter: the enum value, its display text, an icon name and an
 * optional color.
 */
namespace Archivar.Sage50.Commands.UI.Auxiliary
{
    public class VoucherStateFilterItem
    {
        public VoucherStateFilterItem(VoucherStateEnum type, string value, string iconKind, string color = null)
        {
            Type = type;
            Value = value;
            IconKind = iconKind;
            Color = color;
        }

        public string Color { get; set; }

        /// <summary>
        /// The enum's numeric value, e.g. Open gives 1.
        /// </summary>
        public int IntType { get { return (int)Type; } }

        public VoucherStateEnum Type { get; set; }

        public string Value { get; set; }

        public string IconKind { get; set; }
    }
}
