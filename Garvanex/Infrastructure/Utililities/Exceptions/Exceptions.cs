// The namespace of the product's exception types. ConfigurationHelpers and TestHandler name it;
// nothing of it is used yet.
namespace Garvanex.Infrastructure.Utililities.Exceptions
{
}
