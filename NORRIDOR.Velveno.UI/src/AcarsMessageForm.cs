/*
 * A dialog takes free text and, on Send, turns it into one upper-cased, '^'-separated string with
 * no line longer than 39 characters. That string is stored in AcarsMessageFormatted, and the
 * dialog closes with DialogResult OK; Cancel closes it with DialogResult Cancel. The constructor
 * builds the controls and then applies a dark colour scheme to them. GetWordGroups is a separate
 * static helper that groups words under a length limit, and the Send handler does not use it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NORRIDOR.Velveno.Core;


namespace NORRIDOR.Velveno.UI
{
    public class AcarsMessageForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts empty and is only ever appended to, so each Send adds to whatever it already
        /// holds.
        /// </summary>
        public string AcarsMessageFormatted = "";

        private System.ComponentModel.IContainer components = null;

        public AcarsMessageForm()
        {
            // Must come first, because the control fields stay null until this call creates them
            // and the colour settings below would throw.
            this.InitializeComponent();
            this.BackColor = Color.FromArgb(13, 20, 30);
            this.ForeColor = Color.FromArgb(235, 241, 247);
            this.Font = new Font("Segoe UI", 9.5f);
            metroLabel1.ForeColor = this.ForeColor;
            metroLabel2.ForeColor = Color.FromArgb(157, 174, 192);
            MessageText.BackColor = Color.FromArgb(31, 44, 59);
            MessageText.ForeColor = this.ForeColor;
            button1.BackColor = Color.FromArgb(57, 145, 220); button1.ForeColor = Color.White;
            // The chained assignment makes both buttons flat.
            button2.FlatStyle = button1.FlatStyle = FlatStyle.Flat;
        }

        private void button2_Click(Object sender, EventArgs e)
        {
            this.Close();
            this.DialogResult = DialogResult.Cancel;
        }

        private void button1_Click(Object sender, EventArgs e)
        {
            // Line breaks become '^' separators, '=' is removed, and the text is upper-cased. Each
            // line gets a trailing '^', so an empty message yields "^".
            foreach (string s in MessageText.Text.Replace("\r\n", "^").Replace("\n", "^").Replace("\r", "^").Replace("=", "").ToUpper().Split('^'))
            {
                string wrapped = "";
                string rest = s;

                // Lines are cut every 39 characters, even mid-word. An 85-character line becomes
                // 39^39^7^.
                while (rest.Length > 39)
                {
                    wrapped += rest.Substring(0, 39) + "^";
                    rest = rest.Substring(39);
                }
                wrapped += rest;
                // "AB\nCD" gives "AB^CD^", since every line, wrapped or not, ends with '^'.
                this.AcarsMessageFormatted += wrapped + "^";
            }
            // The OK result tells a ShowDialog caller that AcarsMessageFormatted has been filled.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Joins words into groups shorter than limit. Runs of spaces or line breaks add no empty
        /// groups. With limit 10, "AB CDE FGHIJ" gives "AB CDE" and "FGHIJ".
        /// </summary>
        public static System.Collections.Generic.List<string> GetWordGroups(string text, int limit)
        {
            var separators = new[] { " ", "\r\n", "\n" };

            // With StringSplitOptions.None, repeated separators give empty entries, which the
            // whitespace test below skips. A lone '\r' or a tab is not a separator.
            var words = text.Split(separators, StringSplitOptions.None); // Breaks into individual words

            var result = new List<string>();

            var current = "";
            foreach (var word in words)
            {
                if (!string.IsNullOrWhiteSpace(word))
                {
                    // When current is empty, Join yields " word", and Trim strips the leading
                    // space.
                    var next = string.Join(" ", current, word).Trim();

                    // Because the test is >=, a joined group never reaches limit. Only a single
                    // long word can; as the first word it starts the first group, not an empty one.
                    if (next.Length >= limit && current.Length > 0)
                    {
                        result.Add(current);
                        current = word;
                    }
                    else
                    {
                        current = next;
                    }
                }
            }

            // Text that is empty or only separators returns an empty list.
            if (current.Length > 0)
            {
                result.Add(current);
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// SuspendLayout and ResumeLayout bracket the setup so the button, label and text-box
        /// layout is applied once. Click handlers for both buttons are also wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.metroLabel1 = new System.Windows.Forms.Label();
            this.metroLabel2 = new System.Windows.Forms.Label();
            this.MessageText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // button1
            this.button1.Location = new System.Drawing.Point(275, 389);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Send";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // button2
            this.button2.Location = new System.Drawing.Point(55, 389);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // metroLabel1
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.Location = new System.Drawing.Point(55, 60);
            this.metroLabel1.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(311, 19);
            this.metroLabel1.TabIndex = 52;
            this.metroLabel1.Text = "Type or Copy and Paste a Message below to send.  ";
            // metroLabel2
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.Location = new System.Drawing.Point(27, 79);
            this.metroLabel2.Margin = new System.Windows.Forms.Padding(7, 0, 7, 0);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(355, 19);
            this.metroLabel2.TabIndex = 53;
            this.metroLabel2.Text = "It will automatically be wrapped to fit the NORRIDOR printer width.";
            // MessageText
            this.MessageText.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MessageText.Location = new System.Drawing.Point(55, 102);
            this.MessageText.Multiline = true;
            this.MessageText.Name = "MessageText";
            this.MessageText.Size = new System.Drawing.Size(295, 281);
            this.MessageText.TabIndex = 54;
            // AcarsMessageForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(403, 428);
            this.Controls.Add(this.MessageText);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "AcarsMessageForm";
            this.Text = "Printed ACARS Message";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Button button1;
        private Button button2;
        private Label metroLabel1;
        private Label metroLabel2;
        private TextBox MessageText;
    }
}
