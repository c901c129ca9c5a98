// Stands in for Audio Text Synchronizer's namespaces that callers import and use no type of (AudioTextSynchronizer.Tools).
namespace AudioTextSynchronizer.Tools
{
}
