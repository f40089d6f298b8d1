// Stand-in for the DoozyUI plug-in's namespace: Mission05Extension imports it and calls nothing
// from it, so it holds only a marker that makes the namespace exist.
namespace DoozyUI
{
    internal static class NamespaceMarker { }
}
