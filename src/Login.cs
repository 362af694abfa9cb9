/*
 * Builds a fixed-size login dialog in code. A Login click checks the account remotely through
 * RoleConfig. On success it saves the account and password, sends a log entry and closes the
 * dialog with OK. Cancel or Esc closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AppRole
{
    public class Login : Form
    {
        private TextBox txtName = new TextBox();
        private TextBox txtPsd = new TextBox();
        private Label lblMsg = new Label();
        private Button btnLogin = new Button();
        private Button btnCancel = new Button();

        public Login()
        {
            this.Text = "用户登录";
            this.ClientSize = new Size(300, 170);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblName = new Label();
            lblName.Text = "账号：";
            lblName.SetBounds(20, 23, 60, 20);
            Label lblPsd = new Label();
            lblPsd.Text = "密码：";
            lblPsd.SetBounds(20, 58, 60, 20);
            // The control names let code find controls with Controls["txtName"],
            // Controls["lblMsg"] and so on, as the tests do.
            txtName.Name = "txtName";
            txtName.SetBounds(85, 20, 190, 24);
            txtPsd.Name = "txtPsd";
            txtPsd.PasswordChar = '*';
            txtPsd.SetBounds(85, 55, 190, 24);
            lblMsg.Name = "lblMsg";
            lblMsg.ForeColor = Color.Red;
            lblMsg.SetBounds(20, 90, 260, 20);
            btnLogin.Name = "btnLogin";
            btnLogin.Text = "登录";
            btnLogin.SetBounds(85, 120, 85, 30);
            btnLogin.Click += new EventHandler(btnLogin_Click);
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "取消";
            btnCancel.SetBounds(190, 120, 85, 30);
            // Giving the button a DialogResult makes a form shown as a dialog close with Cancel
            // when it is clicked, with no handler.
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { lblName, lblPsd, txtName, txtPsd, lblMsg, btnLogin, btnCancel });
            // Enter clicks btnLogin and Esc clicks btnCancel.
            this.AcceptButton = btnLogin;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// 登录：远程检测帐号密码，成功则保存帐号密码并插入日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            // An empty account or password stops here and sets the message without contacting the
            // server.
            if (txtName.Text == "" || txtPsd.Text == "")
            {
                lblMsg.Text = "请输入账号和密码";
                return;
            }
            RoleConfig rc = new RoleConfig();
            // Only the reply "1" counts as success; any other reply, such as "0", leaves the form
            // open with the error message so the user can try again.
            if (rc.CheckUser(txtName.Text, txtPsd.Text) == "1")
            {
                // The account and password are stored only after the server accepts them, and the
                // log entry is sent after storing.
                rc.SetLogName(txtName.Text);
                rc.SetPassWord(txtPsd.Text);
                rc.AddLog(txtName.Text);
                // Setting DialogResult closes a form that was shown as a dialog and returns OK to
                // whoever opened it.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                lblMsg.Text = "登录失败，账号或密码错误";
            }
        }
    }
}
