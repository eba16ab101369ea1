// The namespace of the product's image lists. GpuTableView names it; nothing of it is used yet.
namespace Garvanex.Controls.UiGlobals.ImageManagement
{
}
