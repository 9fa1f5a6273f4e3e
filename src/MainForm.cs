using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EgDDEsvr
{
    public partial class MainForm : Form
    {
        public String ServName;
        public edgeCode EgProc;

        public EgDDEServer m_DDESvr;

        public MainForm()
        {
            InitializeComponent();
            ServName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            int ret = 0;

            EgProc = new edgeCode(ServName);
            // The service's shutdown callback leads to Stop, which is what finally ends the
            // process.
            EgProc.mInstMainClose = new edgeCode.CallbackMainClose(Stop);
            ret = EgProc.InitService();
            if (ret != 0)
            {
                MessageBox.Show(string.Format("Failed: initial {0}. {1} (0x{2})", ServName, ret.ToString(), ret.ToString("X8")), ServName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The exit code is 0 even when initialization fails; the failure is shown only in
                // the message box. The tray icon is hidden first, as in Stop.
                notifyIcon1.Visible = false;
                Environment.Exit(0);
                return;
            }

            m_DDESvr = new EgDDEServer(EgProc.MyTags.AppName, EgProc);
            if (!m_DDESvr.Start())
            {
                ret = (int)EDGECONST.EG_DDE_RET_CD.EG_DDE_RET_ERROR_OCCURED;
                EgProc.MyTags.SetLastError((int)EDGECONST.EG_DDE_RET_CD.EG_DDE_RET_ERROR_OCCURED);
                MessageBox.Show(string.Format("Failed: start DDE Server. {0} (0x{1})", ret.ToString(), ret.ToString("X8")), ServName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A failed DDE start leaves the tray process running with the error written to the
                // last error tag.
                return;
            }
        }


        //コントロール終了！！
        public void Stop()
        {
            try
            {
                m_DDESvr.End();
                EgProc.KillService();
                // Under Mono the process does not end while the tray icon is still shown; the
                // icon is hidden on the form's own thread, since Stop runs on the mailbox thread.
                Invoke(new MethodInvoker(() => notifyIcon1.Visible = false));
            }
            catch (Exception exp)
            {
                EgProc.LOG(MethodBase.GetCurrentMethod().Name + " : " + exp.Message);
            }
            // Exit is needed here, even after an error, because FormClosing cancels every close,
            // so the form never closes by itself.
            Environment.Exit(0);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Closing is turned into a shutdown message to this service's own mailbox, and
                // shutdown then reaches Stop through the callback.
                EgProc.SendMyMbox((int)EDGECONST.EG_SYSTEM_STATUS.EG_SYSTEM_SHUTDOWN);
                e.Cancel = true;
            }
            catch (Exception)
            {
            }
        }

        private void 終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
