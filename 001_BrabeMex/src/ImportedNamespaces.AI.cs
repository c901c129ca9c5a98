// Namespaces that the AI lesson, conversation and character files import (using) while none of
// their types is used by them; the namespaces are declared here so that those imports resolve.
namespace AI.NPC { }
namespace BRATAREL.Packets { }
namespace BrabeMex.Networking { }
namespace BrabeMex.Outreach { }
namespace BrabeMex.UI.Nodes { }
namespace CreatorSpace.Tools { }
namespace DSMod { }
namespace EstradaUnity.NexusAPI.NexusClasses { }
namespace tpr.packets.ai.agent { }
namespace tpr.packets.ai.user.audio { }
namespace VXR.AI { }
namespace VXR.SDK { }
