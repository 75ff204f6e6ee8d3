using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using AllegroScraperApp.Helpers;
using AllegroScraperApp.Models;
using AllegroScraperApp.Services;
using Microsoft.Web.WebView2.WinForms;

namespace AllegroScraperApp.Forms
{
    /// <summary>
    /// Okno główne: przeglądarka scrapera, przyciski zadań i dziennik statusu.
    /// </summary>
    public class MainForm : Form
    {
        private readonly TaskStore _taskStore = new TaskStore(TaskStore.DefaultPath);
        private List<ScraperTask> _tasks = new List<ScraperTask>();
        private TaskRunner _taskRunner;

        private System.ComponentModel.IContainer components;
        private WebView2 webView;
        private Button btnNewTask;
        private Button btnUpdateTask;
        private TextBox txtLog;

        public MainForm()
        {
            InitializeComponent();
        }

        private async void MainForm_Load(object sender, EventArgs e)
        {
            // CoreWebView2 is null until this completes, and the scraper needs it, so the scraper
            // is created only after this await.
            await webView.EnsureCoreWebView2Async();
            // Scraper przechwytuje kontekst UI w konstruktorze, więc tworzymy go na wątku UI
            var scraper = new AllegroScraper(webView, new Services.ImageConverter(), AppendLog);
            _taskRunner = new TaskRunner(scraper, AppendLog);
            _tasks = _taskStore.Load();
            AppendLog($"Wczytano zapisanych zadań: {_tasks.Count}");
            // The buttons start disabled in InitializeComponent. Enabling them only here keeps a
            // click from reaching a null _taskRunner.
            btnNewTask.Enabled = true;
            btnUpdateTask.Enabled = true;
        }

        private async void BtnNewTask_Click(object sender, EventArgs e)
        {
            ScraperTask task;
            using (var configForm = new ScraperConfigForm())
            {
                if (configForm.ShowDialog(this) != DialogResult.OK)
                    return;
                task = configForm.ResultTask;
            }

            // The task is saved before it runs, so it is kept even if the run fails.
            _tasks.Add(task);
            _taskStore.Save(_tasks);
            await RunTaskAsync(task);
        }

        private async void BtnUpdateTask_Click(object sender, EventArgs e)
        {
            ScraperTask selectedTask;
            using (var selectionForm = new TaskSelectionForm(_tasks))
            {
                if (selectionForm.ShowDialog(this) != DialogResult.OK)
                    return;
                selectedTask = selectionForm.SelectedTask;
            }

            ScraperTask task;
            using (var configForm = new ScraperConfigForm(selectedTask))
            {
                if (configForm.ShowDialog(this) != DialogResult.OK)
                    return;
                task = configForm.ResultTask;
            }

            // Zadanie z tym samym Id zastępuje poprzednie
            _tasks[_tasks.FindIndex(t => t.Id == task.Id)] = task;
            _taskStore.Save(_tasks);
            await RunTaskAsync(task);
        }

        private async Task RunTaskAsync(ScraperTask task)
        {
            // Both tasks share the one scraper and WebView. The buttons stay disabled until the
            // run ends, so a second task cannot start meanwhile.
            btnNewTask.Enabled = false;
            btnUpdateTask.Enabled = false;
            try
            {
                await _taskRunner.RunAsync(task);
                // Saves again to persist the LastRunAt that RunAsync set.
                _taskStore.Save(_tasks);
                MessageBox.Show(this, $"Zadanie \"{task.Name}\" zakończone. Plik CSV: {task.CsvFilePath}",
                    "Zakończono", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The click handlers are async void, so an exception that got past this catch
                // would reach the UI thread unhandled.
                Logger.LogError("Błąd zadania " + task.Name, ex);
                AppendLog("Błąd: " + ex.Message);
                MessageBox.Show(this, "Zadanie nie powiodło się: " + ex.Message,
                    "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnNewTask.Enabled = true;
                btnUpdateTask.Enabled = true;
            }
        }

        private void AppendLog(string message)
        {
            // Writes to the control directly, so it must be called on the UI thread.
            txtLog.AppendText($"{DateTime.Now:HH:mm:ss} {message}{Environment.NewLine}");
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
            webView = new WebView2();
            btnNewTask = new Button();
            btnUpdateTask = new Button();
            txtLog = new TextBox();
            SuspendLayout();
            // 
            // btnNewTask
            // 
            btnNewTask.Enabled = false;
            btnNewTask.Location = new Point(12, 12);
            btnNewTask.Name = "btnNewTask";
            btnNewTask.Size = new Size(150, 30);
            btnNewTask.TabIndex = 0;
            btnNewTask.Text = "Nowe zadanie";
            btnNewTask.UseVisualStyleBackColor = true;
            btnNewTask.Click += BtnNewTask_Click;
            // 
            // btnUpdateTask
            // 
            btnUpdateTask.Enabled = false;
            btnUpdateTask.Location = new Point(170, 12);
            btnUpdateTask.Name = "btnUpdateTask";
            btnUpdateTask.Size = new Size(150, 30);
            btnUpdateTask.TabIndex = 1;
            btnUpdateTask.Text = "Aktualizuj zadanie";
            btnUpdateTask.UseVisualStyleBackColor = true;
            btnUpdateTask.Click += BtnUpdateTask_Click;
            // 
            // txtLog
            // 
            txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtLog.Location = new Point(12, 50);
            txtLog.Multiline = true;
            txtLog.Name = "txtLog";
            txtLog.ReadOnly = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Size = new Size(960, 250);
            txtLog.TabIndex = 2;
            // 
            // webView
            // 
            webView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            webView.Location = new Point(12, 310);
            webView.Name = "webView";
            webView.Size = new Size(960, 340);
            webView.TabIndex = 3;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(984, 661);
            Controls.Add(webView);
            Controls.Add(txtLog);
            Controls.Add(btnUpdateTask);
            Controls.Add(btnNewTask);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Allegro Scraper - WERSJA DEMO";
            Load += MainForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
