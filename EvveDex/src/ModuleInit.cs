using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace EvveDex
{
    /// <summary>
    /// Runs once when EvveDex is first used: Print_Proof and Type_conversion need the GB2312 code
    /// page, and PrintImg needs System.Drawing, which on Linux runs only with its Unix switch on.
    /// </summary>
    static class ModuleInit
    {
        [ModuleInitializer]
        internal static void Init()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
        }
    }
}
