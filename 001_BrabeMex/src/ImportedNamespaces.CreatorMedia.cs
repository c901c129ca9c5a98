// Namespaces that the creator and media files import (AudioNodeManager, PDFNodeManager, SpawnableMenu, Tool3DPenMenu) and no
// file declares; none of their types is used by them; the namespaces are declared here so that those imports resolve.
namespace BrabeMex.Core { }
namespace BrabeMex.Features { }
namespace BrabeMex.Launcher { }
namespace BrabeMex.MiniMenu { }
namespace Network { }
namespace VXRLOnlineSync { }
