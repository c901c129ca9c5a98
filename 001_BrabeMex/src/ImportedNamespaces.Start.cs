// Namespaces that files of 001 import and that no file of the parts declares; nothing of theirs is used by those
// files, so each is declared here, empty, for the imports to resolve.
namespace BeaufortAI { }
namespace BrabeMex.EstradaMiniLMS.ExamManager { }
namespace BrabeMex.HTTPS { }
namespace BrabeMex.Portals { }
namespace BrabeMex.Systems { }
namespace BrabeMex.VXR.Core.Scripts.Core.Defaults { }
namespace Estrada { }
namespace NetworkVR.Avatar { }
namespace Nexus { }
namespace Nexus.Logging { }
namespace Utility { }
namespace VXR_Logger { }
namespace BrabeMex.Networking { }
namespace BrabeMex.UI { }
namespace VXR.Auth.User { }
namespace VXRL.AssetStorage { }
namespace VXRL.Utils { }
namespace BrabeMex.MediaScreens { }
namespace Estrada.Localization.Runtime.Extension { }
namespace UI.Core { }
namespace VXRL.Shared.TextControllers { }
namespace BrabeMex.Categories { }
