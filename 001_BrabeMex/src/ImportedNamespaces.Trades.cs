// Namespaces that the trades and history-room files import (using) while none of their types is
// used by them; the namespaces are declared here so that those imports resolve.
namespace DialogueSystem { }
namespace Immersive.Tool { }
namespace VXR.Event { }
namespace VXR.Sound { }
namespace VXRL.Translations.Runtime { }
namespace Wires { }
namespace XRPF.LaserPointer { }
