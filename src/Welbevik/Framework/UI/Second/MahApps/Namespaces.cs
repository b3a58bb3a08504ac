// Namespaces the view models import and use nothing from.
namespace Welbevik.Framework.UI.Second.MahApps
{
}

namespace Welbevik.Framework.UI.Second.MahApps.Dialogs
{
}
