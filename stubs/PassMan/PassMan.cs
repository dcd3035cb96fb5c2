// Stands in for the Pleasant Password Server client library (namespace PassMan, not served by NuGet). RebexHelper
// imports the root namespace without using a type of it; this declaration makes the namespace known.
namespace PassMan
{
}
