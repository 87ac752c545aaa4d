// TortaliaSoftware.Common (Util.ExtractPath) is the suite's KellermanSoftware.Common; its Compression is this part's own
// (TortaliaSoftware/Common/Compression.cs). DeviceInformation.cs names the auto-update namespace TalbeLor.AutoUpdateFileLogic:
// it is TortaliaStores.AutoUpdateFileLogic.
global using KellermanSoftware.Common;
global using TortaliaStores.AutoUpdateFileLogic;

namespace TalbeLor.AutoUpdateFileLogic { }
