// Stands in for MahApps.Metro.IconPacks: the icon is a plain control that shows the name of its kind (the art is not available).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        None,
        ChevronDoubleDown,
        ChevronDoubleUp,
        Cog,
        DotsVertical,
        Update
    }

    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial), new PropertyMetadata(PackIconMaterialKind.None, (d, e) => ((PackIconMaterial)d).ToolTip = e.NewValue.ToString()));

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
