namespace Dist
{
    public class ProgressForm : System.Windows.Forms.Form
    {
        public ProgressForm()
        {
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.MinimizeBox = true;
            this.MaximizeBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Width = 450;
            this.Height = 174;
            this.Text = "Extracting SFX";


            System.Windows.Forms.Label label;
            label = new System.Windows.Forms.Label();
            label.Left = 9;
            label.Top = 9;
            label.Text = "Extracting...";
            label.Width = 500;

            this.labelCurrentFile = new System.Windows.Forms.Label();
            this.labelCurrentFile.Left = 9;
            this.labelCurrentFile.Top = 37;
            this.labelCurrentFile.Text = "Current: ";
            this.labelCurrentFile.Width = 500;

            this.labelLocation = new System.Windows.Forms.Label();
            this.labelLocation.Left = 9;
            this.labelLocation.Top = 61;
            this.labelLocation.Text = "To: ";
            this.labelLocation.Width = 500;
            this.labelLocation.Height = 13;

            this.progressbar = new System.Windows.Forms.ProgressBar();
            this.progressbar.Left = 12;
            this.progressbar.Top = 77;
            this.progressbar.Width = 423;
            this.progressbar.Height = 26;


            this.Cancel = new System.Windows.Forms.Button();
            this.Cancel.Text = "Cancel";
            this.Cancel.Left = 360;
            this.Cancel.Top = 111;

            this.Controls.Add(label);
            this.Controls.Add(this.labelCurrentFile);
            this.Controls.Add(this.labelLocation);
            this.Controls.Add(this.progressbar);
            this.Controls.Add(this.Cancel);

        }

        public System.Windows.Forms.Label labelCurrentFile;
        public System.Windows.Forms.Label labelLocation;
        public System.Windows.Forms.Button Cancel;
        public System.Windows.Forms.ProgressBar progressbar;
    }
}
