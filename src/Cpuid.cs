/*
 * Runs wmic without a window and returns the processor id it prints.
 */
using System.Diagnostics;

namespace AppRole
{
    public class Cpuid
    {
        /// <summary>
        /// 获取本机CPU编号（wmic cpu get ProcessorId）
        /// </summary>
        /// <returns></returns>
        public string getRNum()
        {
            ProcessStartInfo psi = new ProcessStartInfo("wmic", "cpu get ProcessorId");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;
            Process p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Splitting on CR and LF and dropping empty entries leaves the header at index 0 and
            // the first processor's id at index 1; if wmic prints no value line, lines[1] throws.
            string[] lines = output.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            return lines[1].Trim();
        }
    }
}
