using System.Windows.Forms;
using AllegroScraperApp.Forms;
using AllegroScraperApp.Models;
using Xunit;

namespace AllegroScraperApp.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Single throws if the name is missing or repeated, so each lookup also checks that the
        /// control name is unique.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void ConfigDialogGivesTaskFromItsFields()
        {
            var (result, task, optionsBounds) = WinForms.Run(() =>
            {
                var form = new ScraperConfigForm();
                form.Show();
                // The spaces check that the dialog trims the name.
                Find<TextBox>(form, "txtTaskName").Text = " Papiernia ";
                Find<TextBox>(form, "txtStoreUrl").Text = "https://allegro.pl/uzytkownik/papiernia";
                Find<TextBox>(form, "txtCsvPath").Text = "/tmp/papiernia.csv";
                Find<TextBox>(form, "txtImagesFolder").Text = "/tmp/papiernia";
                Find<CheckBox>(form, "chkIncludeDescriptionHtml").Checked = false;
                Find<CheckBox>(form, "chkUsePriceWithDelivery").Checked = true;
                // Bounds are read before the click, which closes the dialog.
                var bounds = Find<GroupBox>(form, "grpOptions").Controls.Cast<Control>().Select(c => c.Bounds).ToList();
                Find<Button>(form, "btnStart").PerformClick();
                return Task.FromResult((form.DialogResult, form.ResultTask, bounds));
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(("Papiernia", "https://allegro.pl/uzytkownik/papiernia", "/tmp/papiernia.csv", "/tmp/papiernia"),
                (task.Name, task.StoreUrl, task.CsvFilePath, task.ImagesFolderPath));
            Assert.True(task.Options.IncludeTitle && task.Options.UsePriceWithDelivery && !task.Options.IncludeDescriptionHtml);
            // A task created in the dialog has no FTP settings and is not scheduled.
            Assert.Null(task.FtpSettings);
            Assert.False(task.IsScheduled);
            // Żadne pole wyboru opcji nie zasłania innego
            Assert.All(optionsBounds, a => Assert.Single(optionsBounds, b => a.IntersectsWith(b)));
        }

        [Fact]
        public void ConfigDialogShowsExistingTaskAndKeepsItsId()
        {
            var existing = new ScraperTask
            {
                Name = "Papiernia",
                StoreUrl = "https://allegro.pl/uzytkownik/papiernia",
                CsvFilePath = "/tmp/papiernia.csv",
                ImagesFolderPath = "/tmp/papiernia",
                ScheduleIntervalMinutes = 20000,
                Options = new ScraperOptions { IncludeCategory = true }
            };

            var (name, category, title, interval, task) = WinForms.Run(() =>
            {
                var form = new ScraperConfigForm(existing);
                form.Show();
                var shown = (Find<TextBox>(form, "txtTaskName").Text, Find<CheckBox>(form, "chkIncludeCategory").Checked,
                    Find<CheckBox>(form, "chkIncludeTitle").Checked, Find<NumericUpDown>(form, "numScheduleInterval").Value);
                Find<Button>(form, "btnStart").PerformClick();
                return Task.FromResult((shown.Item1, shown.Item2, shown.Item3, shown.Item4, form.ResultTask));
            });

            // The title option stays off: the dialog shows the stored options, not the defaults a
            // new task gets.
            Assert.Equal(("Papiernia", true, false, 10080m), (name, category, title, interval));
            // MainForm replaces the stored task by Id, so the edited task must keep it.
            Assert.Equal(existing.Id, task.Id);
        }

        [Fact]
        public void SelectionDialogGivesTaskAtSelectedPosition()
        {
            var tasks = Enumerable.Range(1, 3).Select(i => new ScraperTask { Name = $"Zadanie {i}" }).ToList();

            var selected = WinForms.Run(() =>
            {
                var form = new TaskSelectionForm(tasks);
                form.Show();
                Find<ListBox>(form, "listBoxTasks").SelectedIndex = 2;
                Find<Button>(form, "btnSelect").PerformClick();
                // Gives null when the dialog did not return OK, so Assert.Same fails.
                return Task.FromResult(form.DialogResult == DialogResult.OK ? form.SelectedTask : null);
            });

            Assert.Same(tasks[2], selected);
        }

        [Fact]
        public void SelectionDialogStaysOpenWithNothingSelected()
        {
            var (result, visible) = WinForms.Run(() =>
            {
                // With an empty list there is nothing to select.
                using var form = new TaskSelectionForm(new List<ScraperTask>());
                form.Show();
                Find<Button>(form, "btnSelect").PerformClick();
                return Task.FromResult((form.DialogResult, form.Visible));
            });

            // No DialogResult is set and the form stays open.
            Assert.Equal((DialogResult.None, true), (result, visible));
        }
    }
}
