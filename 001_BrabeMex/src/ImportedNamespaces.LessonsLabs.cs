// Namespaces that lesson, lab and mass-casualty files import (using) while none of their types is
// used by them; the namespaces are declared here so that those imports resolve.
namespace BrabeMex.GlobalVariables { }
namespace BrabeMex.Stations_and_Stands { }
namespace BrabeMex.Multiplayer { }
namespace BrabeMex.PuNNet { }
namespace ExtensionMethods { }
namespace SolreTix.TriggerVolumes { }
namespace VXRL.LocalizationSDK { }
namespace VXRL.NPCDialogSystem { }
namespace DOC.Effects { }
namespace CallaTixFramework { }
namespace VXRLInputSystem { }
