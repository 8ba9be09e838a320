// Namespaces that the scripts import and that hold nothing of their own here.
namespace Telranex.Base
{
}

namespace Telranex.UI
{
}

namespace Multiplayer
{
}
