/*
 * Integration tests that run RoleConfig against the licence-server stub shared through
 * IClassFixture. They check both the replies and the exact comma-separated messages the stub
 * reports. StartWith drives the Login form that Start may open, from a Forms timer on the test's
 * own thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AppRole.Tests
{
    public class ServerTests : IClassFixture<LicenceServer>
    {
        private LicenceServer server;

        public ServerTests(LicenceServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// 调用Start()，登录窗体打开时交给act操作
        /// </summary>
        private static string StartWith(Action<Login> act)
        {
            Exception error = null;
            // A Forms timer ticks only while this thread runs a message loop, so act can run only
            // while Start is pumping messages, for example with the Login form open.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                Login fm = Application.OpenForms.OfType<Login>().FirstOrDefault();
                if (fm == null)
                {
                    return;
                }
                // Stopping the timer before act ensures act runs only once, even if it takes
                // longer than one tick.
                timer.Stop();
                try
                {
                    act(fm);
                }
                catch (Exception ex)
                {
                    // Closing the form lets Start return, so the captured exception can be
                    // rethrown on the test's path.
                    error = ex;
                    fm.Close();
                }
            };
            timer.Start();
            string result = new RoleConfig().Start();
            timer.Dispose();
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        [Fact]
        public void CheckUserIsRefusedAndAddLogIsSent()
        {
            RoleConfig rc = RoleConfigTests.New();
            RoleConfig.Pid = "7";
            Assert.Equal("0", rc.CheckUser("bob", "pw"));
            // Each message is a list of fields that ends with a comma; the stub refuses bob with
            // "0".
            Assert.Equal("checkuser,bob,pw,", server.Next());
            rc.AddLog("bob");
            Assert.Equal("addlog,bob,7,", server.Next());
        }

        [Fact]
        public void CheckSnSendsTheDecryptedIdWithTheCpu()
        {
            RoleConfig rc = RoleConfigTests.New();
            string cpu = new Cpuid().getRNum();
            Assert.Matches("^[0-9A-F]+$", cpu);
            // Only one checksn message is expected, so input that is not valid Jiami hex is
            // refused without a message being sent; the decrypted "42" becomes RoleConfig.Id and
            // travels with the processor id.
            Assert.Equal("0", rc.CheckSn("not a serial"));
            Assert.Equal("0", rc.CheckSn(new Jiami().Encrypt("42", "SERIALKY")));
            Assert.Equal("42", RoleConfig.Id);
            Assert.Equal("checksn," + cpu + ",42,", server.Next());
            rc.AddCpuid();
            Assert.Equal("addcpuid," + cpu + ",42,", server.Next());
        }

        [Fact]
        public void StartWithAutoLoginLogsWithoutDialog()
        {
            RoleConfig rc = RoleConfigTests.New();
            RoleConfig.Pid = "8";
            rc.SetLogName("amy");
            rc.SetAutoLogin("amy");
            bool opened = false;
            // With a stored account and a matching auto-login, Start returns "1" and sends addlog;
            // the timer never finds a Login form, so opened stays false.
            Assert.Equal("1", StartWith(fm => { opened = true; fm.Close(); }));
            Assert.False(opened);
            Assert.Equal("addlog,amy,8,", server.Next());
        }

        [Fact]
        public void StartShowsLoginThatRefusesAndCancels()
        {
            // New is called only to get a fresh product name, with no stored account, so Start has
            // to show the Login form.
            RoleConfigTests.New();
            string empty = null, refused = null;
            bool open = false;
            string result = StartWith(fm =>
            {
                // The first click has no password, so it sets the message locally; the second
                // click sends checkuser, is refused and changes the message.
                fm.Controls["txtName"].Text = "bob";
                ((Button)fm.AcceptButton).PerformClick();
                empty = fm.Controls["lblMsg"].Text;
                fm.Controls["txtPsd"].Text = "pw";
                ((Button)fm.AcceptButton).PerformClick();
                refused = fm.Controls["lblMsg"].Text;
                // A refused login leaves the form visible with DialogResult still None.
                open = fm.Visible && fm.DialogResult == DialogResult.None;
                ((Button)fm.CancelButton).PerformClick();
            });
            // After Cancel, Start has set Istry and returned an empty string.
            Assert.True(AppRole.Start.Istry);
            Assert.NotEqual("", empty);
            Assert.Equal("checkuser,bob,pw,", server.Next());
            Assert.NotEqual(empty, refused);
            Assert.True(open);
            Assert.Equal("", result);
        }
    }
}
