// Stand-in for the host program's airway model: only the members the module uses.
namespace VentsimObjects { internal static class Placeholder { } }
