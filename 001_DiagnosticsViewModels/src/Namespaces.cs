// Namespaces that the view models import and that hold none of the types they use; each must
// exist for the imports to compile.
namespace Diagnostics.Model.CableTest { }
namespace Diagnostics.Model.Edid { }
namespace Diagnostics.Sdk.Logging { }
namespace Diagnostics.Shared.ViewModels.Pages { }
namespace Diagnostics.ViewModels.Validation { }
