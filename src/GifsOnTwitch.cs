/*
 * Shows a window whose picture box displays GIFs picked from Twitch chat and clears it after ten
 * seconds with no new one. The constructor reads config.json from the working directory, hands it
 * to a TwitchClient that connects to chat, and then starts the background worker. The worker's
 * loop polls chat through ReadChat. Both the loop and TwitchClient change the picture box and
 * window only through Invoke, because these run off the window's thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;


namespace Display_Gif_to_Twitch
{
    public class GifsOnTwitch : Form
    {
        private TwitchClient tc;
        private Configuration c;
        private System.ComponentModel.IContainer components;
        public PictureBox pictureBox1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        public GifsOnTwitch()
        {
            InitializeComponent();
            tc = new TwitchClient(this);
            // The file is looked up in the current working directory, not beside the executable.
            string json = File.ReadAllText(Environment.CurrentDirectory + "/config.json");

            Configuration config = JsonSerializer.Deserialize<Configuration>(json);
            // Start must come before the worker runs, since ReadChat uses the connection that
            // Start opens.
            tc.Start(config);
            backgroundWorker1.RunWorkerAsync();
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The stopwatch stays stopped at zero until the first GIF is shown, so the box is not
            // cleared before then.
            Stopwatch sw = new Stopwatch();
            while (true)
            {
                if (tc.ReadChat())
                {
                    sw.Reset();
                    sw.Start();
                }


                // Once ten seconds pass after the last GIF, the image is cleared and the stopwatch
                // is reset. It then stays stopped until ReadChat shows another GIF.
                if (sw.Elapsed.TotalSeconds > 10)
                {
                    sw.Stop();
                    sw.Reset();
                    // The picture box belongs to the window's thread.
                    pictureBox1.Invoke((Action)(() => pictureBox1.Image = null));

                }
                // Waits 100 ms between chat polls.
                System.Threading.Thread.Sleep(100);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.FromArgb(11, 255, 11);
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(548, 443);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
           
            // 
            // GifsOnTwitch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 361);
            this.Controls.Add(this.pictureBox1);
            this.Name = "GifsOnTwitch";
            this.Text = "Gifs On Twitch";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
