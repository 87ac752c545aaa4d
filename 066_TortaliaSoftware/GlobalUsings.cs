// The file-scoped files of this part were written with implicit usings.
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Threading;
global using KellermanSoftware.Licensing;
