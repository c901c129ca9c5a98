// Namespaces that the interaction files (grabbing, hands, locomotion, avatars) import and that no file of the
// parts or stand-ins declares; nothing of theirs is used by those files, so each is declared here, empty, for the
// imports to resolve.
namespace AvatarComms { }
namespace BrabeMex.Areas { }
namespace BrabeMex.SELSABEXCreatorSpaces { }
namespace GARSATOR.Conditionals { }
namespace LucidSightTools { }
namespace MelsaTo.UIUtils { }
namespace Omi.VXR { }
namespace VXR.Interactables.Stamps3D { }
namespace VXR.UI.Subtitles { }
namespace UnityEngine.Apple { }
namespace UnityEngine.TextCore { }
namespace UnityEngine.UIElements { }
