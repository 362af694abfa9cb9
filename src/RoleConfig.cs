/*
 * Keeps one product's licence and login state under the local-machine registry key
 * SOFTWARE\…\Pname, and talks to a remote server through Client for account, serial and log
 * checks. Every instance method reads the static Pname, Pid and Id, so these must be set before
 * any registry or server call. Values under the key are told apart by a suffix on Pname: none for
 * the role, 1 for the log name, 2 for the password, 3 for the serial, 8 for the first-login flag
 * and 9 for the auto-login name. Start ties these together: it either accepts a saved auto-login
 * or shows the Login dialog. The class also hashes files with MD5 and clips controls to rounded
 * shapes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Win32;

using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace AppRole
{
    public class RoleConfig
    {
        /// <summary>
        /// Backing delegate for FreeEvent; it stays null until a handler is added, and
        /// BravetixFreeEvent invokes it directly.
        /// </summary>
        private static FreeDelegate _freeHandler;

        private static FufeiDelegate _fufeiHandler;

        public delegate void FreeDelegate();

        public delegate void FufeiDelegate();

        public static event FreeDelegate FreeEvent
        {
            // On a static accessor, Synchronized locks on the type, so concurrent add and remove
            // calls can't lose a handler while the delegate chain is rebuilt.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _freeHandler = (FreeDelegate)Delegate.Combine(_freeHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _freeHandler = (FreeDelegate)Delegate.Remove(_freeHandler, value);
            }
        }

        public static event FufeiDelegate FufeiEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _fufeiHandler = (FufeiDelegate)Delegate.Combine(_fufeiHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _fufeiHandler = (FufeiDelegate)Delegate.Remove(_fufeiHandler, value);
            }
        }

        /// <summary>
        /// Filled by CheckSn with the decrypted serial and later sent by AddCpuid, so CheckSn has
        /// to run first.
        /// </summary>
        private static string _id = "" ;
        /// <summary>
        /// 商品ID
        /// </summary>
        public static string Id
        {
            get { return _id; }
            set { _id = value;}
        }

        /// <summary>
        /// Sent to the server by AddLog and built into the return path that Buy encrypts.
        /// </summary>
        private static string _pid = "";
        /// <summary>
        /// 产品编号
        /// </summary>
        public static string Pid
        {
            get { return _pid;}
            set {
                _pid = value ;
                   }
        }

        /// <summary>
        /// Used both as the name of the registry subkey and as the prefix of every value name under
        /// it, e.g. Pname "Tool" gives the values "Tool", "Tool1", "Tool2" and so on.
        /// </summary>
        private static string _pname = "";
        /// <summary>
        /// 产品名称
        /// </summary>
        public static string Pname
        {
            get { return _pname; }
            set { _pname = value;}
        }

        /// <summary>
        /// Start resets this to "" and sets it to "1" only when login succeeds.
        /// </summary>
        private static string _returnStatus = "";
        /// <summary>
        /// 特殊返回值
        /// </summary>
        public static string ReturnStatus
        {
            get { return _returnStatus;}
            set { _returnStatus = value;}
        }

        /// <summary>
        /// 检测是否被授权
        /// </summary>
        /// <returns></returns>
        public bool CheckRole()
        {
            try
            {
                Jiami cx = new Jiami();
                // The default 0 comes back when the key exists but the value doesn't; null comes
                // back only when the key itself is missing.
                Object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname, 0);
                if (o == null)
                {
                    return false;
                }

                // Matches the value that SetRole writes, namely Pname encrypted with the same key
                // string; any exception from decrypting is caught and counts as unauthorised.
                if (cx.Decrypt(o.ToString(), "LOCALKEY") == Pname)
                {
                    return true ;
                }
                return false ;
            }
            catch (System.Exception)
            {
                
                return false ;
            }
        }

        /// <summary>
        /// 设置注册表中的角色
        /// </summary>
        public void SetRole()
        {
            Jiami cx = new Jiami();
            // Registry.SetValue creates the key if it is missing; the Set methods don't catch
            // exceptions, so a failure to write HKLM reaches the caller.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname, cx.Encrypt(Pname, "LOCALKEY"),
                              RegistryValueKind.String);
        }

        /// <summary>
        /// 把sn写入序列号
        /// </summary>
        /// <param name="sn"></param>
        public void SetSn(string sn)
        {
            // The serial is stored as given, with no encryption, unlike the log name, password and
            // auto-login values.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname  + "3", sn, RegistryValueKind.String);
        }
        
        /// <summary>
        /// 读取注册表中的SN码
        /// </summary>
        /// <returns></returns>
        public string GetSn()
        {
            try
            {
                // A missing value returns the "" default, but a missing key returns null, and then
                // ToString throws; both cases end up as "".
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname +"3", "").ToString();

            }
            catch(System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 到指定网站的指定网页购买
        /// </summary>
        /// <param name="logname"></param>
        /// <param name="psd"></param>
        public void Buy(string logname, string psd)
        {
            Jiami cx = new Jiami();
            string url;
            // All three query parameters are encrypted with the same buyer key string; the return
            // path also carries Pid.
            url = "http://www.shop.example/does.aspx?mode=" + cx.Encrypt(logname, "BUYERKEY");
            url += "&key=" + cx.Encrypt(psd, "BUYERKEY");
            url += "&returnurl=" + cx.Encrypt("pay/pay.aspx?pid=" + Pid, "BUYERKEY");
            // The URL is handed to Process.Start, which opens it with the system's default
            // handler.
            Process.Start(url);
        }

        /// <summary>
        /// 设置登录账号
        /// </summary>
        /// <param name="logname"></param>
        public void SetLogName(string logname)
        {
            Jiami cx = new Jiami();
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname + "1", cx.Encrypt(logname, "LOCALKEY"),
                              RegistryValueKind.String);
        }
       
        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="psd"></param>
        public void SetPassWord(string psd)
        {
            Jiami cx = new Jiami();
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname + "2", cx.Encrypt(psd, "LOCALKEY"),
                              RegistryValueKind.String);
        }
        /// <summary>
        /// 设置自动登录账号
        /// </summary>
        /// <param name="logname"></param>
        public void SetAutoLogin(string logname)
        {
            Jiami cx = new Jiami();
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname + "9", cx.Encrypt(logname, "LOCALKEY"),
                              RegistryValueKind.String);
        }

        /// <summary>
        /// 设置首次登陆标志
        /// </summary>
        public void SetFirstLogin()
        {
            Jiami cx = new Jiami();
            // The flag is stored as plain "1", so GetFirstLogin returns "1" after this call and ""
            // before it.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname + "8", "1",
                              RegistryValueKind.String);
        }
        /// <summary>
        /// 得到首次登陆标志
        /// </summary>
        /// <returns></returns>
        public string GetFirstLogin()
        {
            try
            {
                return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname, Pname + "8", "").ToString();

            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 从注册获取自动登录账号
        /// </summary>
        /// <returns></returns>
        public string GetAutoLogin()
        {
            try
            {
                Jiami cx = new Jiami();
                string c;
                c = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname,
                                      Pname + "9", "").ToString();
                // The value is read with the "" default and then decrypted; a missing key or a
                // failed decrypt both give "".
                return cx.Decrypt(c, "LOCALKEY");

            }
            catch (System.Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 从注册获取账户信息
        /// </summary>
        /// <returns></returns>
        public string GetLogName()
        {
            try
            {
                Jiami cx = new Jiami();
                string c;
                c = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname,
                                      Pname + "1", "").ToString();
                return cx.Decrypt(c, "LOCALKEY");

            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 判断是否自动登录
        /// </summary>
        /// <returns></returns>
        public bool IsAutoLogin()
        {
            string a, b;
            a = GetAutoLogin();
            b = GetLogName();

            // The non-empty test stops two missing values from counting as a match: both getters
            // return "" then, and a would equal b. The saved auto-login name must equal the saved
            // log name.
            if (a != "" && b == a)
            {
                
                return true;
                }
            return false;
        }

        /// <summary>
        /// 从注册获取密码信息
        /// </summary>
        /// <returns></returns>
        public string GetPassWord()
        {
            try
            {
                Jiami cx = new Jiami();
                string c;
                c = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + Pname,
                                      Pname + "2", "").ToString();
                return cx.Decrypt(c, "LOCALKEY");

            }
            catch (System.Exception)
            {
                return "";
            }
        }

        #region 删除帐户信息

        /// <summary>
        /// 删除软件注册表信息
        /// </summary>
        public void DeleteLogName()
        {
            // Each level, SOFTWARE, the vendor key and Pname, is opened writable and checked for
            // null, so a missing level means nothing is deleted.
            RegistryKey myregistry = Registry.LocalMachine;
            RegistryKey regKey = myregistry.OpenSubKey(@"SOFTWARE", true);

            if (regKey != null)
            {
                RegistryKey rregKey = regKey.OpenSubKey(@"bravetix", true);
                if (rregKey != null)
                {
                    RegistryKey rrregKey = rregKey.OpenSubKey(Pname, true);
                    if (rrregKey != null)
                    {
                        // DeleteValue without a second argument throws when the value is absent,
                        // so the value is read first and deleted only if it exists.
                        object objValue = rrregKey.GetValue(Pname + "1", null); //看看注册表是否已存在
                        if (objValue != null)
                        {
                            rrregKey.DeleteValue(Pname + "1");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 删除软件注册表密码
        /// </summary>
        public void DeletePsd()
        {
            RegistryKey myregistry = Registry.LocalMachine;
            RegistryKey regKey = myregistry.OpenSubKey(@"SOFTWARE", true);

            if (regKey != null)
            {
                RegistryKey rregKey = regKey.OpenSubKey(@"bravetix", true);
                if (rregKey != null)
                {
                    RegistryKey rrregKey = rregKey.OpenSubKey(Pname, true);
                    if (rrregKey != null)
                    {
                        object objValue = rrregKey.GetValue(Pname + "2", null); //看看注册表是否已存在
                        if (objValue != null)
                        {
                            rrregKey.DeleteValue(Pname + "2");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除自动登录
        /// </summary>
        public void DeleteAutoLogin()
        {
            RegistryKey myregistry = Registry.LocalMachine;
            RegistryKey regKey = myregistry.OpenSubKey(@"SOFTWARE", true);

            if (regKey != null)
            {
                RegistryKey rregKey = regKey.OpenSubKey(@"bravetix", true);
                if (rregKey != null)
                {
                    RegistryKey rrregKey = rregKey.OpenSubKey(Pname, true);
                    if (rrregKey != null)
                    {
                        object objValue = rrregKey.GetValue(Pname + "9", null); //看看注册表是否已存在
                        if (objValue != null)
                        {
                            rrregKey.DeleteValue(Pname + "9");
                        }
                    }
                }
            }
        }
        #endregion
        #region 检测帐号密码远程和检测序列号
        /// <summary>
        /// 检测帐号密码远程
        /// </summary>
        /// <param name="logname"></param>
        /// <param name="psd"></param>
        /// <returns></returns>
        public string CheckUser(string logname, string psd)
        {
            Client cli = new Client();
            // Commands go out as comma-separated fields with a trailing comma; the server's reply
            // string is returned unchanged.
            return cli.Send("checkuser," + logname + "," + psd + ",");

        }

        /// <summary>
        /// 通知服务器端插入一条日志
        /// </summary>
        /// <param name="logname"></param>
        public void AddLog(string logname)
        {
            Client cli = new Client();
            cli.Send("addlog," + logname + "," + Pid + ",");
        }

        /// <summary>
        /// 检测序列号
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public string CheckSn(string sn)
        {
            string p;

            try
            {
                // Id is assigned before the server call, so it keeps the decrypted serial even
                // when a later step throws and the result becomes "0".
                Jiami cx = new Jiami();
                //获取sn解码
                Id = cx.Decrypt(sn, "SERIALKY");

                //服务器判断id的状态
                Cpuid cp = new Cpuid();
                string cpu;
                cpu = cp.getRNum();
                Client cli = new Client();

                // The machine number from Cpuid is sent together with the decrypted Id, so the
                // server sees both the serial and this machine.
                p = cli.Send("checksn," + cpu + "," + Id + ",");
            }
            catch (System.Exception)
            {

                // Any failure, whether decrypting, reading the CPU number or sending, gives the
                // result "0".
                p = "0";
            }
            return p;
        }
        /// <summary>
        /// 通知服务器插入ID和cpuid
        /// </summary>
        public void AddCpuid()
        {
            Cpuid cp = new Cpuid();
            string cpu = cp.getRNum();
            Client cli = new Client();
            // Uses the Id that an earlier CheckSn left in the static field.
            cli.Send("addcpuid," + cpu + "," + Id + ",");
        }
        #endregion
        #region 开始验证
        /// <summary>
        /// 开始验证，返回值为空说明验证失败
        /// </summary>
        /// <returns></returns>
        public string Start()
        {
            // Cleared first so that a failed dialog returns "", which callers treat as
            // verification failed.
            ReturnStatus = "";
            if (IsAutoLogin())
            {
                // The auto-login path sends a server log entry for the saved name and shows no UI.
                AddLog(GetAutoLogin());
                ReturnStatus = "1";
            }
            else
            {
                // Written with its full name because this method is also called Start; the flag on
                // the Start class is set before the Login form opens.
                AppRole.Start.Istry = true;
                Login fm = new Login();
                fm.ShowDialog();
                // ShowDialog blocks until the form closes; only a DialogResult of OK counts as a
                // successful login.
                if (fm.DialogResult == DialogResult.OK)
                {
                    ReturnStatus = "1";
                }
            }
            return ReturnStatus;
        }
        #endregion
        public static void BravetixFreeEvent()
        {
            // Call only after a handler has been added to FreeEvent, because the call goes
            // straight to the backing field.
            _freeHandler();
        }

        public static void BravetixFuFeiEvent()
        {
            // Has the same requirement for FufeiEvent as BravetixFreeEvent has for FreeEvent.
            _fufeiHandler();
        }
        public static string GetMd5Hash(string filename)
        {
            // The whole file is read into a buffer the size of its length, and the hash is
            // computed over that buffer.
            FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] data = new byte[fileStream.Length];
            fileStream.Read(data, 0, data.Length);
            fileStream.Flush();
            fileStream.Close();
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(data);
            StringBuilder stringBuilder = new StringBuilder();
            if (hash.Length > 0)
            {
                for (int i = 0; i < hash.Length; i++)
                {
                    // Each of the 16 MD5 bytes becomes two lower-case hex digits, e.g. 0x0A gives
                    // "0a", so the result is 32 characters long.
                    stringBuilder.Append(hash[i].ToString("x2"));
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// 异型窗体
        /// </summary>
        /// <param name="sender">注册的控件控件类型</param>
        /// <param name="corner">圆角大小</param>
        /// <param name="tension">曲线张力</param>
        public void Type(Control sender, Int32 corner, Double tension)
        {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            // Two points are placed on each edge, inset by corner from each end, and joined into a
            // closed curve whose roundness is set by tension. For example, a 200×100 control with
            // corner 10 gives (0,10), (10,0), (190,0), (200,10), (200,90), (190,100), (10,100),
            // (0,90).
            path.AddClosedCurve(new System.Drawing.Point[8]{            new System.Drawing.Point(0,corner),            //左边上方点
            new System.Drawing.Point( corner,0),                           //上边左边点
            new System.Drawing.Point( sender.Width-corner,0),              //上边右边点
            new System.Drawing.Point( sender.Width,corner),                //右边上方点
            new System.Drawing.Point( sender.Width,sender.Height-corner),  //右边下方点
            new System.Drawing.Point(sender.Width-corner,sender.Height),   //下边右边点
            new System.Drawing.Point(corner,sender.Height),                //下边左边点
            new System.Drawing.Point(0, sender.Height-corner)		        //左边下方点
        }, (float)tension);
        // The region is built from the size the control has now, so it has to be built again after
        // a resize to keep fitting.
        sender.Region = new Region(path);
    }
    }

    
}
