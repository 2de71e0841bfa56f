namespace _1258_Manager
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Shows a help page that ships beside the program. The path is taken relative to the
    /// program's folder.
    /// </summary>
    public class HelpBrowser : Form
    {
        private WebBrowser webBrowser;

        public HelpBrowser(string path)
        {
            this.InitializeComponent();
            string folder = Path.GetDirectoryName(typeof(HelpBrowser).Assembly.Location);
            this.webBrowser.Url = new Uri(Path.Combine(folder, path));
        }

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            base.SuspendLayout();
            this.webBrowser.Dock = DockStyle.Fill;
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.TabIndex = 0;
            base.ClientSize = new System.Drawing.Size(600, 500);
            base.Controls.Add(this.webBrowser);
            base.Name = "HelpBrowser";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Help";
            base.ResumeLayout(false);
        }
    }
}
