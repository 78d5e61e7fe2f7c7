namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helpers.Process
{
    /// <summary>
    /// Runs Windows' command interpreter
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Runs cmd.exe with an argument line and waits for it.
        /// </summary>
        /// <param name="arguments">The argument line, e.g. "/C ver".</param>
        /// <param name="standardOutput">What it wrote to standard output.</param>
        /// <returns>Its exit code.</returns>
        public static int RunCmd(string arguments, out string standardOutput)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                standardOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
