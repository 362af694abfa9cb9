/*
 * xUnit tests for RoleConfig's registry-backed values, its static events, its MD5 helper and its
 * control region shaping, plus Jiami round trips. Registry tests call New, which gives the static
 * Pname a fresh name so that each test reads and writes its own registry key.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppRole.Tests
{
    public class RoleConfigTests
    {
        /// <summary>
        /// 每个测试用自己的产品名称，注册表互不影响
        /// </summary>
        public static RoleConfig New()
        {
            // The "N" format gives 32 hex digits with no dashes, so the name is unique and
            // contains only letters and digits.
            RoleConfig.Pname = "AppRoleTest" + Guid.NewGuid().ToString("N");
            return new RoleConfig();
        }

        /// <summary>
        /// Reads the stored value directly, bypassing RoleConfig, so tests can see what is really
        /// in the registry; it returns null when the value is missing.
        /// </summary>
        private static object Raw(string name)
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + RoleConfig.Pname, name, null);
        }

        [Fact]
        public void AccountStoreKeepsEncryptedValuesAndDeletesThem()
        {
            RoleConfig rc = New();
            Assert.Equal("", rc.GetLogName());
            rc.SetLogName("用户amy");
            rc.SetPassWord("pw1");
            Assert.Equal("用户amy", rc.GetLogName());
            Assert.Equal("pw1", rc.GetPassWord());
            // The value names are Pname plus "1" for the account and Pname plus "2" for the
            // password; the raw values differ from the plain text, so they are stored encoded.
            Assert.NotEqual("用户amy", Raw(RoleConfig.Pname + "1"));
            Assert.NotEqual("pw1", Raw(RoleConfig.Pname + "2"));

            Assert.False(rc.IsAutoLogin());
            // Auto-login counts only when its name matches the stored account: "bob" does not,
            // "用户amy" does.
            rc.SetAutoLogin("bob");
            Assert.False(rc.IsAutoLogin());
            rc.SetAutoLogin("用户amy");
            Assert.Equal("用户amy", rc.GetAutoLogin());
            Assert.True(rc.IsAutoLogin());

            Assert.Equal("", rc.GetFirstLogin());
            rc.SetFirstLogin();
            Assert.Equal("1", rc.GetFirstLogin());

            rc.DeleteAutoLogin();
            Assert.Equal("", rc.GetAutoLogin());
            Assert.False(rc.IsAutoLogin());
            // Deleting the password leaves the account name in place.
            rc.DeletePsd();
            Assert.Equal("", rc.GetPassWord());
            Assert.Equal("用户amy", rc.GetLogName());
            rc.DeleteLogName();
            Assert.Equal("", rc.GetLogName());
        }

        [Fact]
        public void CheckRoleOnlyAcceptsWhatSetRoleWrote()
        {
            RoleConfig rc = New();
            Assert.False(rc.CheckRole());
            rc.SetRole();
            Assert.True(rc.CheckRole());
            // Writing the product name as a plain value over the role entry makes CheckRole fail,
            // so only the value that SetRole writes is accepted.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\bravetix\" + RoleConfig.Pname, RoleConfig.Pname, RoleConfig.Pname);
            Assert.False(rc.CheckRole());
        }

        [Fact]
        public void SerialIsStored()
        {
            RoleConfig rc = New();
            Assert.Equal("", rc.GetSn());
            rc.SetSn("SN-123");
            Assert.Equal("SN-123", rc.GetSn());
        }

        [Fact]
        public void EventsRunTheirHandlersUntilRemoved()
        {
            int free = 0, fufei = 0, removed = 0;
            RoleConfig.FreeDelegate f = () => free++;
            RoleConfig.FreeDelegate r = () => removed++;
            RoleConfig.FufeiDelegate p = () => fufei++;
            RoleConfig.FreeEvent += f;
            RoleConfig.FreeEvent += r;
            RoleConfig.FufeiEvent += p;
            // r is removed before the events fire, so removed must stay 0; f and p are removed at
            // the end because the events are static and would otherwise outlive this test.
            RoleConfig.FreeEvent -= r;
            RoleConfig.BravetixFreeEvent();
            RoleConfig.BravetixFuFeiEvent();
            RoleConfig.FreeEvent -= f;
            RoleConfig.FufeiEvent -= p;
            Assert.Equal(1, free);
            Assert.Equal(1, fufei);
            Assert.Equal(0, removed);
        }

        [Fact]
        public void Md5HashOfFileIsLowerCaseHex()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            // "abc" is the standard MD5 test input; WriteAllText writes UTF-8 without a BOM, so
            // the file holds exactly those three bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", RoleConfig.GetMd5Hash(file));
            File.Delete(file);
        }

        [Fact]
        public void TypeCutsTheCornersOutOfTheRegion()
        {
            Control c = new Control();
            c.Size = new Size(100, 80);
            // With arguments 20 and 0 on a 100x80 control, points near the top-left and
            // bottom-right corners fall outside the region, while the centre and the middle of the
            // left edge stay inside.
            new RoleConfig().Type(c, 20, 0);
            Assert.False(c.Region.IsVisible(2, 2));
            Assert.False(c.Region.IsVisible(97, 77));
            Assert.True(c.Region.IsVisible(50, 40));
            Assert.True(c.Region.IsVisible(2, 40));
        }

        [Fact]
        public void JiamiRoundTripsAsHexAndNeedsItsKey()
        {
            Jiami cx = new Jiami();
            string enc = cx.Encrypt("pay/pay.aspx?pid=7 用户", "BUYERKEY");
            // The pattern accepts only whole bytes written as uppercase hex pairs.
            Assert.Matches("^([0-9A-F]{2})+$", enc);
            Assert.Equal("pay/pay.aspx?pid=7 用户", cx.Decrypt(enc, "BUYERKEY"));
            string other;
            // With the wrong key, the padding check either throws CryptographicException or
            // returns other text; both cases count as not recovering the plain text.
            try
            {
                other = cx.Decrypt(enc, "LOCALKEY");
            }
            catch (CryptographicException)
            {
                other = null;
            }
            Assert.NotEqual("pay/pay.aspx?pid=7 用户", other);
        }
    }
}
