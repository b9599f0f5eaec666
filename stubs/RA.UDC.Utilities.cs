// Stand-in for the communication utilities (RA.UDC.Utilities): the package uses only the message types in RA.UDC.Utilities.Message.
using System;

namespace RA.UDC.Utilities
{
    // No IdentityObject here: the identity object CcwDeviceCatalog.cs decodes is the data model's
    // (FenlevioAutomation.ConnectedComponentsWorkbench.Micro800DeviceDetailsDataModel.IdentityObject,
    // whose ProductID is a CIPProductID); a second one here would make the name ambiguous.
}
