// Stand-in for two outside namespaces that the game imports and uses nothing from.
namespace HighlanderEngine { static class Unused { } }

namespace Beans.Analytics { static class Unused { } }
