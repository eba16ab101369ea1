// Namespaces that the hardware wizard's files name (ConfigurationManager, ConfigurationHelpers,
// TestHandler, GpuTableView); nothing of them is used yet.
namespace Garvanex.Wizards.Utilities.Collections
{
}

namespace Garvanex.Wizards.Utilities.Serialization
{
}

namespace Garvanex.Wizards.Client
{
}

namespace Garvanex.Infrastructure.Utililities.Exceptions
{
}

namespace Garvanex.Controls.UiGlobals.ImageManagement
{
}
