// The connect models' namespace, imported by the client abstractions; it holds nothing yet.
namespace Snitch.Core.Model.Connect
{
}
