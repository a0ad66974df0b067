// Namespaces the scripts import that hold no types.
namespace Baklava.Localization
{
}

namespace Baklava.Utilities
{
}

namespace PrinovexData
{
}
