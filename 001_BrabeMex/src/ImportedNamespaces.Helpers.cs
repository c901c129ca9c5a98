// Namespaces that helper files import (using) while none of their types is used by them; the
// namespaces are declared here so that those imports resolve.
namespace SELSABEX.AppElements.Utility { }
