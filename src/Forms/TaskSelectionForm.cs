/*
 * Shows the given tasks in a modal dialog and returns the one the user picks. The list box holds
 * one text line per task in the same order as _tasks, so a selected row index is also the index
 * into _tasks. Pressing select stores that task in SelectedTask and closes with OK, while cancel
 * closes with Cancel.
 */
using AllegroScraperApp.Models;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AllegroScraperApp.Forms
{
    public class TaskSelectionForm : Form
    {
        private List<ScraperTask> _tasks;
        private System.ComponentModel.IContainer components;
        private ListBox listBoxTasks;
        private Button btnSelect;
        private Button btnCancel;
        private Label lblInfo;
        /// <summary>
        /// Stays null unless the select button succeeds.
        /// </summary>
        public ScraperTask SelectedTask { get; private set; }

        public TaskSelectionForm(List<ScraperTask> tasks)
        {
            _tasks = tasks;
            // Must run before LoadTasks, which fills the list box this call creates.
            InitializeComponent();
            LoadTasks();
        }

        private void LoadTasks()
        {
            listBoxTasks.Items.Clear();
            foreach (var task in _tasks)
            {
                string item = $"{task.Name} - {task.StoreUrl}";
                if (task.LastRunAt.HasValue)
                {
                    // The last-run time is appended only for tasks that have one.
                    item += $" (Ostatnio: {task.LastRunAt.Value:yyyy-MM-dd HH:mm})";
                }
                listBoxTasks.Items.Add(item);
            }

            // Preselects the first row so select works at once, and leaves an empty list
            // unselected.
            if (listBoxTasks.Items.Count > 0)
            {
                listBoxTasks.SelectedIndex = 0;
            }
        }

        private void BtnSelect_Click(object sender, System.EventArgs e)
        {
            // With no row selected the index is -1, so the click does nothing and the dialog stays
            // open.
            if (listBoxTasks.SelectedIndex >= 0 && listBoxTasks.SelectedIndex < _tasks.Count)
            {
                SelectedTask = _tasks[listBoxTasks.SelectedIndex];
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listBoxTasks = new ListBox();
            btnSelect = new Button();
            btnCancel = new Button();
            lblInfo = new Label();
            SuspendLayout();
            // 
            // lblInfo
            // 
            lblInfo.AutoSize = true;
            lblInfo.Location = new Point(12, 15);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(200, 15);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "Wybierz zadanie do aktualizacji:";
            // 
            // listBoxTasks
            // 
            listBoxTasks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listBoxTasks.FormattingEnabled = true;
            listBoxTasks.ItemHeight = 15;
            listBoxTasks.Location = new Point(12, 35);
            listBoxTasks.Name = "listBoxTasks";
            listBoxTasks.Size = new Size(760, 319);
            listBoxTasks.TabIndex = 1;
            // 
            // btnSelect
            // 
            btnSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSelect.Location = new Point(600, 365);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new Size(80, 30);
            btnSelect.TabIndex = 2;
            btnSelect.Text = "Wybierz";
            btnSelect.UseVisualStyleBackColor = true;
            btnSelect.Click += BtnSelect_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new Point(692, 365);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(80, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Anuluj";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // TaskSelectionForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 407);
            Controls.Add(btnCancel);
            Controls.Add(btnSelect);
            Controls.Add(listBoxTasks);
            Controls.Add(lblInfo);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "TaskSelectionForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Wybierz zadanie do aktualizacji";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
