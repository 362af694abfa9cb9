/*
 * Sets the static product name and product id from the first two command-line arguments, then runs
 * RoleConfig.Start and prints its result in quotes.
 */
using System;
using AppRole;

namespace AppRole.Example
{
    /// <summary>
    /// 宿主程序示例：Example.exe 产品名称 产品编号
    /// </summary>
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Needs at least two arguments, or indexing args throws IndexOutOfRangeException.
            RoleConfig.Pname = args[0];
            RoleConfig.Pid = args[1];
            Console.WriteLine("Start: \"" + new RoleConfig().Start() + "\"");
        }
    }
}
