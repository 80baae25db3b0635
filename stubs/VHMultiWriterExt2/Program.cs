// Stand-in for the encoder probe VHMultiWriterExt2.exe, which the installer runs from its own
// folder once for each hardware encoder (MainWindow.IsCodecInstalled). It finds no hardware: it
// reports the encoder named by its argument as present (exit code 2) when the environment variable
// VH_ENCODER names it, and as absent (exit code 0) otherwise.
using System;

namespace VHMultiWriterExt2
{
    static class Program
    {
        static int Main(string[] args)
        {
            return (args.Length > 0 && args[0] == Environment.GetEnvironmentVariable("VH_ENCODER")) ? 2 : 0;
        }
    }
}
